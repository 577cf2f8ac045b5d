using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// The game's scripting engine.
/// <para>
/// A C# class containing the CrplCore scripting language. All scripting instructions
/// within are given by the definition of the enum STATEMENT. The script, which is a list
/// of commands that execute between Update() calls. The script position is then advanced.
/// </para>
/// </summary>
public partial class CrplCore {

	/// <summary>
	/// Executes one slice of the script. An ordinary call passes all flags false and resumes at
	/// currentCommandIndex. A paused call returns at once unless the script set operateWhilePaused
	/// with OWPZ. A call that requests a handler the script never defined returns before the timers
	/// tick, so it has no effect at all. Because the delay counter, the stacks and the index all
	/// persist between calls, every call depends on the state the previous call left behind.
	/// </summary>
	private void ProcessCommands(bool start, bool final, bool gameLoaded, bool paused = false) {
		// Handle a special, paused case.
		if(paused && !operateWhilePaused) { return; }

		// Special processing. Block delay if script should process. Set different starting points.
		bypassDelay = false;
		// For the start call the ordinary resume point is parked in bypassDelaycci and execution
		// jumps into AWAKE. bypassDelay makes this call ignore any pending DELAY, and at the end
		// of the handler the parked index is restored instead of wrapping to 0. If the script has
		// no AWAKE function the call does nothing.
		if(start) {
			if(funcTable.ContainsKey("AWAKE")) {
				bypassDelay = true;
				bypassDelaycci = currentCommandIndex;
				// funcTable maps a function name to the index of its FUNC command. Starting one
				// past it matters: executing the FUNC marker with an empty callStack would set the
				// index to commands.Count and end the run before the body ran.
				currentCommandIndex = funcTable["AWAKE"] + 1;
			} else {
				return;
			}
		}
		// The DESTROYED handler discards any pending DELAY so it runs in this very call. For
		// example, a script halfway through a 60-call delay still runs its DESTROYED body
		// immediately. bypassDelay stays false here, so when the handler reaches its end the index
		// wraps to 0 like an ordinary run instead of being restored.
		if(final) {
			if(funcTable.ContainsKey("DESTROYED")) {
				currentDelayCount = 0;
				delay = 0;
				currentCommandIndex = funcTable["DESTROYED"] + 1;
			} else {
				return;
			}
		}
		// Handled the same way as AWAKE: the ordinary resume point is parked, delay is bypassed
		// for this call, and the parked index is restored when the GAMELOADED body finishes.
		// Without a GAMELOADED function the call returns untouched.
		if(gameLoaded) {
			if(funcTable.ContainsKey("GAMELOADED")) {
				bypassDelay = true;
				bypassDelaycci = currentCommandIndex;
				currentCommandIndex = funcTable["GAMELOADED"] + 1;
			} else {
				return;
			}
		}

		// Decrement timers that are greater than 0.
		for(int i = 0; i < timers.Length; i++) {
			// Each of the script's timers loses one count per call that gets this far, and stops
			// at 0. A timer set to 30 by TMR0 therefore reads 0 after 30 further calls. Timers
			// keep counting down while a DELAY is pending, but not on calls that returned early
			// above.
			if(timers[i] > 0) {
				--timers[i];
			}
		}

		// If we're not bypassing the delay by special processing, increment delay counter until hitting max.
		if(!bypassDelay && currentDelayCount < delay) {
			// A pending DELAY consumes calls here without running any commands. With delay 3, the
			// three calls after the DELAY raise the counter to 1, 2 and 3, and the fourth call
			// finds 3 < 3 false and resumes the script. A handler call skips this branch even when
			// a delay is pending, and leaves the counter untouched so the ordinary delay picks up
			// where it was.
			currentDelayCount++;
		} else {
			// If we bypassed the delay but there is still a delay, reset the delay.
			if(!bypassDelay && delay > 0) {
				// This is here as a safety measure. If something sets the delay while the delay counter
				// is already at max, simply resetting the counter could result in a infinite delay.
				// Thus if we're bypassing the delay (with, for example, GameLoaded()) and THEN the
				// delay was set to some larger value, force the delay counter to keep the old delay.
				delay = 0;
				// Zeroing both here means the delay has fully elapsed. The run then resumes with
				// the command after the DELAY, because the index was already advanced past it
				// before the earlier call broke out.
				currentDelayCount = 0;
			}

			// If the command index ran past the end of the commands,
			// reset it to the start of the program.
			if(currentCommandIndex >= commands.Count) {
				// The index can sit at or beyond the end of the list when a run stopped there;
				// starting from 0 keeps the indexing below inside the list.
				currentCommandIndex = 0;
			}

			// Process each command.
			int commandsProcess = 0;
			// The Count check keeps an empty command list from being indexed at all. The
			// MAX_COMMANDS cap bounds the work done in one call for scripts that never DELAY,
			// since the loop otherwise only ends at the breaks further down.
			while(commands.Count > 0 && commandsProcess < MAX_COMMANDS) {
				// Increment command process count. If a script doesn't delay
				// and runs off the end of the program, it will process this 
				// amount of commands at most.
				commandsProcess += 1;

                // Execute command.
                Command cmd = commands[currentCommandIndex];
				// Each case reads its operands from the value stack and pushes its results back.
				// Operands are popped in the reverse of the order the script pushed them, so the
				// last value a script pushes is the first one read by the case. Some cases check
				// stack.Count themselves and skip work on a short stack; the others leave that to
				// the GetDataFromStack, GetIntFromStack, GetFloatFromStack, GetStringFromStack and
				// GetListFromStack helpers.
				switch (cmd.statement) {
                // Inside a called function, the end marker acts as a return. It pops the CALL's
                // own index, and the increment below then steps past that CALL. With an empty
                // callStack nothing changes here; when EOS is the last command, the increment
                // carries the index to commands.Count and the run wraps.
                case STATEMENT.EOS: {	// End of Script	// "EOS"
					if(callStack.Count > 0) {
						currentCommandIndex = callStack.Pop();
					}
				    break;
                }
                // Literal values are compiled into cmd.data, so PUSH takes no stack input.
                case STATEMENT.PUSH: {	// Push				// "PUSH"
					stack.Push(cmd.data);
				    break;
                }
                // The REF forms take the variable name from the stack at run time, while READ,
                // WRIT, EXIS and XDEL below use the name compiled into cmd.data. An unset name
                // reads as integer 0 rather than failing, so reading "x" before anything was
                // written to it pushes 0.
                case STATEMENT.REFREAD: {	// Reference Read	// "REF@"
					Data name = GetDataFromStack();
					string str = name.GetString();
					if(heap.ContainsKey(str)) {
						stack.Push(heap[str]);
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // Needs the name on top and the value under it. With fewer than two items the
                // write is skipped and nothing is popped. For example, pushing 5 and then "x"
                // stores 5 under x and leaves the stack two items shorter.
                case STATEMENT.REFWRITE: {	// Reference Write	// "REF!"
					if(stack.Count > 1) {
						Data name = GetDataFromStack();
						string str = name.GetString();
						heap[str] = stack.Pop();
					}
				    break;
                }
                // Pushes integer 1 or 0, so the result can feed IF directly.
                case STATEMENT.REFEXISTS: {	// Reference Exists	// "REF?"
					Data name = GetDataFromStack();
					string str = name.GetString();
					if(heap.ContainsKey(str)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // The ContainsKey test makes deleting an unset name a no-op.
                case STATEMENT.REFDELETE: {	// Reference Delete	// "REFX"
					Data name = GetDataFromStack();
					string str = name.GetString();
					if(heap.ContainsKey(str)) {
						heap.Remove(str);
					}	// fail silently if we tried to remove something that doesn't exist.
				    break;
                }
                // The key is fixed when the script is compiled, so no stack input is needed; a
                // missing key pushes 0, as REF@ does.
                case STATEMENT.READ: {	// Read				// "READ"
					string key = cmd.data.GetString();
					if(heap.ContainsKey(key)) {
						stack.Push(heap[key]);
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // With an empty stack the write is skipped and the variable keeps its previous
                // value.
                case STATEMENT.WRITE: {	// Write			// "WRIT"
					if(stack.Count > 0) {
						string key = cmd.data.GetString();
						heap[key] = stack.Pop();
					}
				    break;
                }
                case STATEMENT.EXISTS: {	// Exists			// "EXIS"
					string key = cmd.data.GetString();
					if(heap.ContainsKey(key)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.DELETE: {	// Delete			// "XDEL"
					string key = cmd.data.GetString();
					if(heap.ContainsKey(key)) {
						heap.Remove(key);
					}	// fail silently if we tried to remove something that doesn't exist.
				    break;
                }
                // Empties this script's whole heap, including variables written through both the
                // REF and the compiled-name forms. The global heap is not touched.
                case STATEMENT.CLEARLOCALS: {	// Clear Locals		// "CLRL"
					heap.Clear();
				    break;
                }
                // The global forms go through GameSpace.instance.globalHeap, one dictionary shared
                // by every script that uses the same GameSpace, so a value written here can be
                // read by another script. A missing name reads as 0, as in the local forms.
                case STATEMENT.REFREADGLOBAL: {	// Reference Read Global // "GLB@"
					Data name = GetDataFromStack();
					string str = name.GetString();
					if(GameSpace.instance.globalHeap.ContainsKey(str)) {
						stack.Push(GameSpace.instance.globalHeap[str]);
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // The name must be on top and the value under it. With fewer than two items the
                // write is skipped and nothing is popped.
                case STATEMENT.REFWRITEGLOBAL: {	// Reference Write Global // "GLB!"
					if(stack.Count > 1) {
						Data name = GetDataFromStack();
						string str = name.GetString();
						GameSpace.instance.globalHeap[str] = stack.Pop();
					}
				    break;
                }
                case STATEMENT.REFEXISTSGLOBAL: {	// Reference Exists Global // "GLB?"
					Data name = GetDataFromStack();
					string str = name.GetString();
					if(GameSpace.instance.globalHeap.ContainsKey(str)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.REFDELETEGLOBAL: {	// Reference Delete Global	// "GLBX"
					Data name = GetDataFromStack();
					string str = name.GetString();
					GameSpace.instance.globalHeap.Remove(str);
				    break;
                }
                // The key comes from cmd.data, as in READ, but the lookup is in the shared global
                // heap.
                case STATEMENT.READGLOBAL: {	// Read Global		// "GLRD"
					string key = cmd.data.GetString();
					if(GameSpace.instance.globalHeap.ContainsKey(key)) {
						stack.Push(GameSpace.instance.globalHeap[key]);
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // An empty stack leaves the global untouched.
                case STATEMENT.WRITEGLOBAL: {	// Write Global		// "GLWR"
					if(stack.Count > 0) {
						string key = cmd.data.GetString();
						GameSpace.instance.globalHeap[key] = stack.Pop();
					}
				    break;
                }
                case STATEMENT.EXISTSGLOBAL: {	// Exists Global	// "GLEX"
					string key = cmd.data.GetString();
					if(GameSpace.instance.globalHeap.ContainsKey(key)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.DELETEGLOBAL: {	// Delete Global	// "GLDL"
					string key = cmd.data.GetString();
					if(GameSpace.instance.globalHeap.ContainsKey(key)) {
						GameSpace.instance.globalHeap.Remove(key);
					}	// fail silently if we tried to remove something that doesn't exist.
				    break;
                }
                // Clears every global at once, for all scripts sharing the heap.
                case STATEMENT.CLEARGLOBALS: {	// Clear Globals	// "GLRM"
					GameSpace.instance.globalHeap.Clear();
				    break;
                }
                // The popped name is only added to notPersist here; nothing in this method reads
                // that collection.
                case STATEMENT.NOTPERSIST: {	// Not Persistent	// "NPRS"
					Data name = GetDataFromStack();
					string str = name.GetString();
					notPersist.Add(str);
				    break;
                }
                // Integer 0 is false and any other value is true. On false the index jumps to
                // cmd.data, and because the index is incremented after every statement, execution
                // resumes on the command after that target. On true execution falls through into
                // the next command.
                case STATEMENT.IF: {	// If				// "IF--"
					Data conditionData = GetDataFromStack();
					int condition = conditionData.GetInt();
					if(condition == 0 /* false */) {
						currentCommandIndex = cmd.data.GetInt();
					}
				    break;
                }
                // Executed only when control falls off the end of the preceding branch; it jumps
                // to cmd.data so the commands between this ELSE and that target are skipped.
                case STATEMENT.ELSE: {	// Else				// "ELSE"
					currentCommandIndex = cmd.data.GetInt();
				    break;
                }
                // A jump target only. Jumps land on its index, and the increment carries execution
                // past it.
                case STATEMENT.ENDIF: {	// End If			// "ENIF"
					// Do Nothing.
				    break;
                }
                // Records this WHILE's own index so ENDWHILE can jump back. The jump lands on the
                // WHILE index and the increment then starts on the condition code after it, so the
                // WHILE itself is not re-executed and the stack gains only one entry per loop, not
                // one per pass.
                case STATEMENT.WHILE: {	// While			// "WHL?"
					whileStack.Push(new Data(currentCommandIndex));
				    break;
                }
                // A false condition discards this loop's whileStack entry and jumps to cmd.data;
                // the increment then steps past that target and out of the loop. A true condition
                // falls through into the loop body.
                case STATEMENT.REPEAT: {	// Repeat			// "WHLR"
					Data conditionData = GetDataFromStack();
					int condition = conditionData.GetInt();
					if(condition == 0 /* false */) {
						whileStack.Pop();
						currentCommandIndex = cmd.data.GetInt();
					} else {
						// Do Nothing
					}
				    break;
                }
                // Peek rather than Pop keeps the entry for the next pass. The entry is only
                // removed by a false REPEAT, by BREAK or by RETURN.
                case STATEMENT.ENDWHILE: {	// End While		// "WEND"
					Data commandIndex = whileStack.Peek();
					currentCommandIndex = commandIndex.GetInt();
				    break;
                }
                // cmd.data holds the index of the enclosing loop's closing command. Before jumping
                // there, the loop's bookkeeping is dropped: one whileStack entry for an ENDWHILE,
                // or the three-entry frame for a LOOP. The increment then steps past the closing
                // command, so its back-jump never runs.
                case STATEMENT.BREAK: {	// Break			// "BRK " (For WHILE and LOOP)
					currentCommandIndex = cmd.data.GetInt();
					if(currentCommandIndex < commands.Count) {
						if(commands[currentCommandIndex].statement == STATEMENT.ENDWHILE) {
							whileStack.Pop();
						} else if(commands[currentCommandIndex].statement == STATEMENT.LOOP) {
							loopStack.Pop();	// comand
							loopStack.Pop();	// limit
							loopStack.Pop();	// index
						}
					}
				    break;
                }
                case STATEMENT.DO: {	// Do				// "FRDO"
					Data startData = GetDataFromStack();
					Data limit = GetDataFromStack();
					int i = startData.GetInt();
					int il = limit.GetInt();
					if(i >= il) {
						currentCommandIndex = cmd.data.GetInt();
					} else {
						loopStack.Push(new Data(currentCommandIndex));	// command
						loopStack.Push(new Data(il));					// limit
						loopStack.Push(new Data(i));					// index
					}
				    break;
                }
                case STATEMENT.LOOP: {	// Loop				// "LOOP"
					if(loopStack.Count < 2) {
						DebugText.LogMessage(this, "WARNING: Loop stack vars not present at line: " + cmd.lineNumber);
					} else {
						Data index = loopStack.Pop();
						Data limit = loopStack.Pop();
						Data command = loopStack.Pop();
						if(index.GetInt() + 1 >= limit.GetInt()) {
						} else {
							loopStack.Push(command);
							loopStack.Push(limit);
							loopStack.Push(new Data(index.GetInt() + 1));
							currentCommandIndex = command.GetInt();
						}
					}
				    break;
                }
                // The innermost loop's index is the top entry of loopStack. The value is copied
                // onto the value stack and the frame is left in place. Outside any loop nothing is
                // pushed.
                case STATEMENT.I: {	// Index of loop			// "FLI "
					if(loopStack.Count > 0) {
						stack.Push(loopStack.Peek());
					}
				    break;
                }
                // Reads the next loop out. It lifts off the innermost three-entry frame, peeks the
                // outer frame's index, then pushes the inner frame back in its original order. At
                // least four entries are required; otherwise nothing is pushed.
                case STATEMENT.J: {	// K Index of Second Loop	// "FLJ "
					if(loopStack.Count > 3) {
						Data index = loopStack.Pop();
						Data limit = loopStack.Pop();
						Data command = loopStack.Pop();
						stack.Push(loopStack.Peek());
						loopStack.Push(command);
						loopStack.Push(limit);
						loopStack.Push(index);
					}
				    break;
                }
                // Same technique as J, lifting two inner frames (six entries) to reach the third
                // loop's index. At least seven entries are required.
                case STATEMENT.K: {	// K Index of Third Loop	// "FLK "
					if(loopStack.Count > 6) {
						Data index1 = loopStack.Pop();
						Data limit1 = loopStack.Pop();
						Data command1 = loopStack.Pop();
						Data index2 = loopStack.Pop();
						Data limit2 = loopStack.Pop();
						Data command2 = loopStack.Pop();
						stack.Push(loopStack.Peek());
						loopStack.Push(command2);
						loopStack.Push(limit2);
						loopStack.Push(index2);
						loopStack.Push(command1);
						loopStack.Push(limit1);
						loopStack.Push(index1);
					}
				    break;
                }
                // onceArray keeps one counter per command index. The first time this ONCE executes
                // its slot is 0, and the guarded block runs. Every later pass, and every pass when
                // onceArray is null, jumps to cmd.data instead, and the increment moves past that
                // target.
                case STATEMENT.ONCE: {	// Once				// "ONCE"
					// Start after the last command (below ENDONCE).
					if(onceArray != null && onceArray[currentCommandIndex] == 0) {	// Only perform if we haven't done it already.
						++onceArray[currentCommandIndex];		// Increment once locally so we don't run it again. We left onceArray[nextCommandIndex] at 0 so it could run this time.
					} else {									// Skip the ONCEPOINT
						currentCommandIndex = cmd.data.GetInt();
					}
				    break;
                }
                case STATEMENT.ENDONCE: {	// End Once			// "ENDO"
					// Do Nothing.
				    break;
                }
                case STATEMENT.INVOCATIONCOUNT: {	// Invocation Count		// "INVK"
					stack.Push(new Data((int)invocationCount));
				    break;
                }
                // Pushes the top value a second time; an empty stack is left as is.
                case STATEMENT.DUP: {	// Duplicate			// "DUPX"
					if(stack.Count > 0) {
						stack.Push(stack.Peek());
					}
				    break;
                }
                // Duplicates the top pair in order. A stack ending a b becomes a b a b; with fewer
                // than two items nothing changes.
                case STATEMENT.DUP2: {	// Pair Duplicate			// "DUP2"
					if(stack.Count > 1) {
						Data val1 = stack.Pop();
						Data val2 = stack.Pop();
						stack.Push(val2);
						stack.Push(val1);
						stack.Push(val2);
						stack.Push(val1);
					}
				    break;
                }
                // Exchanges the top two values. A stack ending a b becomes b a; with fewer than
                // two items nothing changes.
                case STATEMENT.SWAP: {	// Swap				// "SWAP"
					if(stack.Count > 1) {
						Data val1 = stack.Pop();
						Data val2 = stack.Pop();
						stack.Push(val1);
						stack.Push(val2);
					}
				    break;
                }
                case STATEMENT.POP: {	// Pop				// "XPOP"
					if(stack.Count > 0) {
						stack.Pop();
					}
				    break;
                }
                case STATEMENT.CLEARSTACK: {	// Clear Stack		// "XCLR"
					stack.Clear();
				    break;
                }
                // Pushes the count taken before the push, so a stack of 3 items gets a 3 on top
                // and then holds 4 items.
                case STATEMENT.STACKSIZE: {	// Stack Size		// "SSIZ"
					stack.Push(new Data(stack.Count));
				    break;
                }
                // The conversion rules for strings and floats are those of Data.GetInt and
                // Data.GetFloat; ASINT and ASFLOAT only re-wrap the converted result.
                case STATEMENT.ASINT: {	// As Int				// "TOI "
					if(stack.Count > 0) {
						Data dat1 = stack.Pop();
						int i = dat1.GetInt();
						stack.Push(new Data(i));
					}
				    break;
                }
                case STATEMENT.ASFLOAT: {	// As Float				// "TOF "
					if(stack.Count > 0) {
						Data dat1 = stack.Pop();
						float f = dat1.GetFloat();
						stack.Push(new Data(f));
					}
				    break;
                }
                // The six comparisons and the five arithmetic operators that follow delegate to
                // Compare and Math, which do their own stack reading and pushing.
                case STATEMENT.GT: {	// Greater Than				// "GT  "
					Compare(STATEMENT.GT);
				    break;
                }
                case STATEMENT.GTE: {	// Greater Than or Equal	// "GTE "
					Compare(STATEMENT.GTE);
				    break;
                }
                case STATEMENT.LT: {	// Less Than				// "LT  "
					Compare(STATEMENT.LT);
				    break;
                }
                case STATEMENT.LTE: {	// Less Than or Equal		// "LTE "
					Compare(STATEMENT.LTE);
				    break;
                }
                case STATEMENT.EQ: {	// Equality					// "EQ  "
					Compare(STATEMENT.EQ);
				    break;
                }
                case STATEMENT.NEQ: {	// Not Equal				// "NEQ "
					Compare(STATEMENT.NEQ);
				    break;
                }
                case STATEMENT.ADD: {	// Addition					// "ADD "
					Math(STATEMENT.ADD);
				    break;
                }
                case STATEMENT.SUB: {	// Subtraction				// "SUB "
					Math(STATEMENT.SUB);
				    break;
                }
                case STATEMENT.MUL: {	// Multiplication			// "MUL "
					Math(STATEMENT.MUL);
				    break;
                }
                case STATEMENT.DIV: {	// Division					// "DIV "
					Math(STATEMENT.DIV);
				    break;
                }
                case STATEMENT.MOD: {	// Modulus					// "MOD "
                    Math(STATEMENT.MOD);
				    break;
                }
                // Keeps the operand's numeric type: an int stays an int and a float stays a float.
                // Any other type, such as a string, is pushed back unchanged, so ABS on "abc"
                // leaves "abc".
                case STATEMENT.ABS: {	// Absolute Value			// "ABS "
					if(stack.Count > 0) {
						Data n = stack.Pop();
						if(n.GetType() == Data.TYPE.FLOAT) {
							stack.Push(new Data(Mathf.Abs(n.GetFloat())));
						} else if(n.GetType() == Data.TYPE.INT) {
							int n1 = n.GetInt();
							if(n1 < 0) {
								n1 = -n1;
							}
							stack.Push(new Data(n1));
						} else {
							// let strings pass...
							stack.Push(n);
						}
					}
				    break;
                }
                // Needs two items: the number of decimal places on top and the value under it. A
                // negative place count becomes 0. System.Math.Round on a double rounds halves to
                // the even neighbour by default, so 2.5 with 0 places gives 2, 3.5 gives 4, and
                // the result is stored back as a float.
                case STATEMENT.ROUND: {	// Round N Places			// "ROUN"
					if(stack.Count > 1) {
						int n = GetIntFromStack();
						if(n < 0) { n = 0; }
						float f = GetFloatFromStack();
						float rounded = (float)System.Math.Round(f, n);
						stack.Push(new Data(rounded));
					}
				    break;
                }
                // Like ABS, NEG keeps ints as ints and floats as floats, and passes any other type
                // through unchanged.
                case STATEMENT.NEG: {	// Negative					// "NEG "
					if(stack.Count > 0) {
						Data n = stack.Pop();
						if(n.GetType() == Data.TYPE.FLOAT) {
							stack.Push(new Data(-n.GetFloat()));
						} else if(n.GetType() == Data.TYPE.INT) {
							int n1 = n.GetInt();
							stack.Push(new Data(-n1));
						} else {
							// let strings pass...
							stack.Push(n);
						}
					}
				    break;
                }
                // Mathf's trigonometric functions work in radians, so 90 degrees must be passed as
                // HALFPI or converted with DEG2RAD first.
                case STATEMENT.SIN: {	// Sine						// "SIN "
					stack.Push(new Data(Mathf.Sin(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.COS: {	// Cosine					// "COS "
					stack.Push(new Data(Mathf.Cos(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.TAN: {	// Tangent					// "TAN "
					stack.Push(new Data(Mathf.Tan(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.ASIN: {	// Arcsine					// "ASIN"
					stack.Push(new Data(Mathf.Asin(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.ACOS: {	// Arccosine				// "ACOS"
					stack.Push(new Data(Mathf.Acos(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.ATAN: {	// Arctangent				// "ATAN"
					stack.Push(new Data(Mathf.Atan(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.ATAN2: {	// Arctangent y,x			// "ATN2"
					float y = GetFloatFromStack();
					float x = GetFloatFromStack();
					stack.Push(new Data(Mathf.Atan2(x, y)));
				    break;
                }
                // TWOPI and TAU push the same value; they are two spellings of one constant.
                case STATEMENT.PI: {	// Pi						// "PI  "
					stack.Push(new Data(Mathf.PI));
				    break;
                }
                case STATEMENT.TWOPI: {	// 2*Pi						// "2PI "
					stack.Push(new Data(2.0f * Mathf.PI));
				    break;
                }
                case STATEMENT.TAU: {	// Tau (2*Pi)				// "TAU "
					stack.Push(new Data(2.0f * Mathf.PI));
				    break;
                }
                case STATEMENT.HALFPI: {	// 0.5*Pi					// "HPI "
					stack.Push(new Data(0.5f * Mathf.PI));
				    break;
                }
                case STATEMENT.QUARTERPI: {	// 0.25*Pi					// "QPI "
					stack.Push(new Data(0.25f * Mathf.PI));
				    break;
                }
                case STATEMENT.E: {	// Euler's Number			// "EXP "
					stack.Push(new Data((float)System.Math.E));
				    break;
                }
                // Pushes the conversion factor (about 57.29578) and not a converted value.
                // Multiplying by it converts radians to degrees, so PI followed by this factor and
                // MUL gives 180.
                case STATEMENT.RAD2DEG: {	// Radians to Degrees		// "RD2D"
					stack.Push(new Data((float)(180.0/System.Math.PI)));
				    break;
                }
                // The reverse factor (about 0.0174533); 180 multiplied by it gives PI.
                case STATEMENT.DEG2RAD: {	// Degrees to Radians		// "DG2R"
					stack.Push(new Data((float)(System.Math.PI/180.0)));
				    break;
                }
                // Pops type, one-sided flag, phase, frequency and amplitude in that order, so a
                // script pushes amplitude, frequency, phase, flag and type. Type values 0 to 6 are
                // the ones the G00 to G06 constants push. Any other type yields 0.0 without
                // calling the generator. Any nonzero flag counts as true, and every call uses this
                // script's signalGeneratorRandSeed.
                case STATEMENT.SIGNALGENERATOR: {	// Signal Generator		// "SIGN"
					int type = GetIntFromStack();
					int isOneSided = GetIntFromStack();
					float phase = GetFloatFromStack();
					float frequency = GetFloatFromStack();
					float amplitude = GetFloatFromStack();

					if(type >= 0 && type <= 6) {
						stack.Push(new Data(SignalGenerator.GetValue(amplitude, frequency, phase, isOneSided != 0, signalGeneratorRandSeed, (SignalGenerator.SignalType)type)));
					} else {
						stack.Push(new Data(0.0f));
					}
				    break;
                }
                // The exponent is on top and the base under it. Pushing 2 and then 3 pushes 8.
                case STATEMENT.POW: {	// X to Pow Y				// "POW "
					// T POW B where T is base and B is exponent
					float e = GetFloatFromStack();
					float b = GetFloatFromStack();
					stack.Push(new Data(Mathf.Pow(b, e)));
				    break;
                }
                case STATEMENT.SQRT: {	// Sqrt of X				// "SQRT"
					stack.Push(new Data(Mathf.Sqrt(GetFloatFromStack())));
				    break;
                }
                // The base is on top and the value under it; Mathf.Log(t, b) is the logarithm of t
                // in base b. Pushing 8 and then 2 pushes 3.
                case STATEMENT.LOG: {	// Log B of X				// "LOG "
					// T LOG B where T is base and B is value
					float b = GetFloatFromStack();
					float t = GetFloatFromStack();
					stack.Push(new Data(Mathf.Log(t, b)));
				    break;
                }
                case STATEMENT.LN: {	// Natural Log of X			// "LN  "
					stack.Push(new Data(Mathf.Log(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.LOG10: {	// Log 10 of X				// "LG10"
					stack.Push(new Data(Mathf.Log10(GetFloatFromStack())));
				    break;
                }
                // Both operands are read as floats, so MIN of ints 3 and 7 pushes 3 as a float,
                // not an int. MAX behaves the same way.
                case STATEMENT.MIN: {	// Minimum of Two			// "MIN "
					float v1 = GetFloatFromStack();
					float v2 = GetFloatFromStack();
					stack.Push(new Data(Mathf.Min(v2, v1)));
				    break;
                }
                case STATEMENT.MAX: {	// Maximum of Two			// "MAX "
					float v1 = GetFloatFromStack();
					float v2 = GetFloatFromStack();
					stack.Push(new Data(Mathf.Max(v2, v1)));
				    break;
                }
                case STATEMENT.FLOOR: {	// Floor of X				// "FLR "
					stack.Push(new Data(Mathf.Floor(GetFloatFromStack())));
				    break;
                }
                case STATEMENT.CEIL: {	// Ceiling of X				// "CEIL"
					stack.Push(new Data(Mathf.Ceil(GetFloatFromStack())));
				    break;
                }
                // Mathf.Approximately allows a small tolerance, so two floats that differ only by
                // rounding noise test as equal and push 1.
                case STATEMENT.APPROXIMATELY: {	// Approximately				// "AP  "
					float n1 = GetFloatFromStack();
					float n2 = GetFloatFromStack();
					if(Mathf.Approximately(n2, n1)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // Always produces a float: ints 3 and 4 give 3.5.
                case STATEMENT.AVG2: {	// Average of 2			// "AVG2"
					float nu1 = GetFloatFromStack();
					float nu2 = GetFloatFromStack();
					stack.Push(new Data((nu2 + nu1) / 2.0f));
				    break;
                }
                // Operands are read as ints, and any nonzero value counts as true. 2 and 5 give 1;
                // 2 and 0 give 0.
                case STATEMENT.AND: {	// And						// "AND "
					int v1 = GetIntFromStack();
					int v2 = GetIntFromStack();
					if(v2 != 0 && v1 != 0) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.OR: {	// Or						// "OR  "
					int v1 = GetIntFromStack();
					int v2 = GetIntFromStack();
					if(v2 != 0 || v1 != 0) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // Exclusive or on truth values: 1 when exactly one operand is nonzero. 3 and 0
                // give 1; 3 and 4 give 0.
                case STATEMENT.XOR: {	// Exclusive Or				// "XOR "
					int v1 = GetIntFromStack();
					int v2 = GetIntFromStack();
					if((v2 != 0 || v1 != 0) && !(v2 != 0 && v1 != 0)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // 0 becomes 1 and every other value, including negatives, becomes 0.
                case STATEMENT.NOT: {	// Not						// "NOT "
					int v1 = GetIntFromStack();
					if(v1 == 0) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.TRUE: {	// True						// "TRUE"
					stack.Push(new Data(1));
				    break;
                }
                case STATEMENT.FALSE: {	// False					// "FALS"
					stack.Push(new Data(0));
				    break;
                }
                // The quote, carriage return and linefeed cases each push a one-character string
                // that can be joined into text with CONCAT.
                case STATEMENT.DOUBLEQUOTE: {	// Double Quotation			// "QUOT"
					stack.Push(new Data("\""));
				    break;
                }
                case STATEMENT.CR: {	// Carriage Return			// "CR  "
					stack.Push(new Data("\r"));
				    break;
                }
                case STATEMENT.LF: {	// Linefeed					// "LF  "
					stack.Push(new Data("\n"));
				    break;
                }   
                // Consumes the value and pushes the name of its Data.TYPE member as a string, such
                // as "INT" or "FLOAT".
                case STATEMENT.GETTYPE: {	// Get Type					// "TYPE"
					Data val = GetDataFromStack();
					stack.Push(new Data(val.GetType().ToString()));
				    break;
                }
                case STATEMENT.CREATELIST: {	// Crete List				// "CRLS"
					stack.Push(new Data(new List<Data>()));
				    break;
                }
                // Pushes a list holding count placeholder entries built with new Data(). A count
                // of 3 gives three entries; zero or a negative count gives an empty list.
                case STATEMENT.CREATELISTSTARTINGSIZE: { // Create Empty List				// "CRLD"
					int count = GetIntFromStack();
					List<Data> list = new List<Data>();
					for(int n = 0; n < count; ++n) {
						list.Add(new Data());
					}
					stack.Push(new Data(list));
				    break;
                }
                // Pops the index first and the list second, so a script pushes list and then
                // index. An index outside 0..Count-1 pushes an empty Data rather than failing.
                case STATEMENT.GETLISTELEMENT: {	// Get Element				// "GET "
					int index = GetIntFromStack();
					List<Data> list = GetListFromStack();
					if(index >= 0 && index < list.Count) {
						stack.Push(list[index]);
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                // Pops value, then index, then list, so a script pushes list, index and value. An
                // index equal to Count appends; any other out-of-range index drops the value
                // silently. On a two-element list, index 2 appends and index 5 does nothing. An
                // empty stack stores integer 0.
                case STATEMENT.SETLISTELEMENT: {	// Set Element				// "SET "
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data(0);
					}
					int index = GetIntFromStack();
					List<Data> list = GetListFromStack();
					if(index >= 0 && index < list.Count) {
						list[index] = value;
					} else if(index == list.Count) {
						list.Add(value);
					}
				    break;
                }
                // Same placement rules as SET, but the value sits below the list, so a script
                // pushes value, list and index.
                case STATEMENT.SETLISTELEMENTRPN: {	// Set Element from RPN		// "SETR"
					int index = GetIntFromStack();
					List<Data> list = GetListFromStack();
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data(0);
					}
					if(index >= 0 && index < list.Count) {
						list[index] = value;
					} else if(index == list.Count) {
						list.Add(value);
					}
				    break;
                }
                // The value is on top and the list under it; an empty stack appends integer 0.
                case STATEMENT.APPENDTOLIST: {	// Append to List			// "APND"
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data(0);
					}
					List<Data> list = GetListFromStack();
					list.Add(value);
				    break;
                }
                // Same operand order as APND, but the value goes to index 0, shifting every
                // element up by one.
                case STATEMENT.PREPENDTOLIST: {	// Prepend to List			// "PREP"
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data(0);
					}
					List<Data> list = GetListFromStack();
					list.Insert(0, value);
				    break;
                }
                // Drains the entire value stack into the list, which must be on top. Values are
                // added in pop order, so a stack of a b c under the list appends c, b, a, and the
                // stack is left empty.
                case STATEMENT.APPENDSTACKTOLIST: {	// Append Stack to List		// "APDS"
					List<Data> list = GetListFromStack();
					while(stack.Count > 0) {
						Data value = stack.Pop();
						list.Add(value);
					}
				    break;
                }
                // Each popped value is inserted at index 0, which restores the stack's
                // bottom-to-top order. A stack of a b c under the list yields a b c at the front
                // of the list, followed by its old contents, with the stack left empty.
                case STATEMENT.PREPENDSTACKTOLIST: {	// Prepend to Stack to List	// "PRPS"
					List<Data> list = GetListFromStack();
					while(stack.Count > 0) {
						Data value = stack.Pop();
						list.Insert(0, value);
					}
				    break;
                }
                // Pops value, index and list. Unlike SET, any index from 0 to Count inclusive
                // inserts, so index Count appends. Any other index drops the value.
                case STATEMENT.INSERTLISTELEMENT: {	// Insert Element			// "INS "
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data(0);
					}
					int index = GetIntFromStack();
					List<Data> list = GetListFromStack();
					if(index >= 0 && index <= list.Count) {
						list.Insert(index, value);
					}
				    break;
                }
                // An index outside the list leaves it unchanged.
                case STATEMENT.REMOVELISTELEMENT: {	// Remove Element			// "RMV "
					int index = GetIntFromStack();
					List<Data> list = GetListFromStack();
					if(index >= 0 && index < list.Count) {
						list.RemoveAt(index);
					}
				    break;
                }
                case STATEMENT.GETLISTCOUNT: {	// Count Elements			// "SIZE"
					List<Data> list = GetListFromStack();
					stack.Push(new Data(list.Count));
				    break;
                }
                // The new list gets its own slots, so later SET, APND or RMV on the copy do not
                // change the original list's length or contents. The elements themselves are the
                // same Data entries as in the original.
                case STATEMENT.COPYLIST: {	// Copy List				// "CLST"
					List<Data> list = GetListFromStack();
					List<Data> copy = new List<Data>(list);
					stack.Push(new Data(copy));
				    break;
                }
                // Every level of copying is done by DeepCopyList.
                case STATEMENT.DEEPCOPYLIST: {	// Deep Copy List			// "DCLS"
					List<Data> list = GetListFromStack();
					stack.Push(new Data(DeepCopyList(list)));
				    break;
                }
                // Enum.Parse with ignoreCase true lets "space" and "Space" both name
                // KeyCode.Space. A name that is not a KeyCode throws inside Parse; the catch logs
                // a warning with the script line and pushes 0, so the script keeps running.
                case STATEMENT.GETKEY: {	// Get Key					// "KEYG"
					string key = GetStringFromStack();
					try {
						KeyCode keycode = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
						if(Input.GetKey(keycode)) {
							stack.Push(new Data(1));
						} else {
							stack.Push(new Data(0));
						}
					} catch(Exception) {
						DebugText.LogMessage(this, "WARNING: GetKey on illegal value: " + key + " at line " + cmd.lineNumber);
						stack.Push(new Data(0));
					}
				    break;
                }
                // While GameSpace.instance.speedFrame is set, key-down reads as 0 no matter what
                // Input reports, so only frames without that flag can report the press. Unknown
                // key names are handled as in KEYG.
                case STATEMENT.GETKEYDOWN: {	// Get Key Down				// "KEYD"
					string key = GetStringFromStack();
					try {
						KeyCode keycode = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
						if(GameSpace.instance.speedFrame) {
							stack.Push(new Data(0));
						} else {
							if(Input.GetKeyDown(keycode)) {
								stack.Push(new Data(1));
							} else {
								stack.Push(new Data(0));
							}
						}
					} catch(Exception) {
						DebugText.LogMessage(this, "WARNING: GetKeyDown on illegal value: " + key + " at line " + cmd.lineNumber);
						stack.Push(new Data(0));
					}
				    break;
                }
                // Key-up follows the same speedFrame and unknown-name rules as KEYD.
                case STATEMENT.GETKEYUP: {	// Get Key Up				// "KEYU"
					string key = GetStringFromStack();
					try {
						KeyCode keycode = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
						if(GameSpace.instance.speedFrame) {
							stack.Push(new Data(0));
						} else {
							if(Input.GetKeyUp(keycode)) {
								stack.Push(new Data(1));
							} else {
								stack.Push(new Data(0));
							}
						}
					} catch(Exception) {
						DebugText.LogMessage(this, "WARNING: GetKeyUp on illegal value: " + key + " at line " + cmd.lineNumber);
						stack.Push(new Data(0));
					}
				    break;
                }
                // The index follows Unity's mouse button numbering: 0 primary, 1 secondary, 2
                // middle.
                case STATEMENT.GETMOUSEBUTTON: {	// Get Mouse Button			// "MSBN"
					int mouseButton = GetIntFromStack();
					if(Input.GetMouseButton(mouseButton)) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // Button-down and button-up edges read as 0 on speedFrame frames, matching KEYD
                // and KEYU.
                case STATEMENT.GETMOUSEBUTTONDOWN: {	// Get Mouse Button Down	// "MSBD"
					int mouseButton = GetIntFromStack();
					if(GameSpace.instance.speedFrame) {
						stack.Push(new Data(0));
					} else {
						if(Input.GetMouseButtonDown(mouseButton)) {
							stack.Push(new Data(1));
						} else {
							stack.Push(new Data(0));
						}
					}
				    break;
                }
                case STATEMENT.GETMOUSEBUTTONUP: {	// Get Mouse Button Up		// "MSBU"
					int mouseButton = GetIntFromStack();
					if(GameSpace.instance.speedFrame) {
						stack.Push(new Data(0));
					} else {
						if(Input.GetMouseButtonUp(mouseButton)) {
							stack.Push(new Data(1));
						} else {
							stack.Push(new Data(0));
						}
					}
				    break;
                }
                // Position as a fraction of the screen size: x 960 on a 1920-wide screen pushes
                // 0.5. X is pushed first, so y is on top.
                case STATEMENT.GETMOUSESCREENPOSITION: {	// Get Mouse Screen Position								// "MSSP"
					stack.Push(new Data(Input.mousePosition.x / Screen.width));	// x pos 0.0f - 1.0f
					stack.Push(new Data(Input.mousePosition.y / Screen.height));	// y pos 0.0f - 1.0f
				    break;
                }
                case STATEMENT.GETMOUSESCREENPIXELPOSITION: {	// Get Mouse Screen Position In Pixels						// "MPSP"
					stack.Push(new Data(Input.mousePosition.x));	// x pos in pixels
					stack.Push(new Data(Input.mousePosition.y));	// y pos in pixels
				    break;
                }
                // Converts the mouse position through the main camera into world coordinates, the
                // same space baseUnit.coordX uses.
                case STATEMENT.GETMOUSEPOSITION: {	// Get Mouse Position		// "MSPO"
					Vector3 mpos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
					stack.Push(new Data(mpos.x));
					stack.Push(new Data(mpos.y));
				    break;
                }
                // Division by GRID_SIZE followed by an int cast truncates toward zero, so a world
                // x just left of 0 also reports cell 0.
                case STATEMENT.GETMOUSECELL: {	// Get Mouse Cell			// "MSCL"
					Vector3 mpos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
					stack.Push(new Data((int)(mpos.x / GameSpace.GRID_SIZE)));
					stack.Push(new Data((int)(mpos.y / GameSpace.GRID_SIZE)));
				    break;
                }
                case STATEMENT.RESETGAMETIME: {	// Reset Game Time			// "GT00"
					GameSpace.instance.updateCount = 0;
				    break;
                }
                // Converts seconds to update counts at 30 per second, so 2.5 seconds becomes 75. A
                // negative value is treated as 0.
                case STATEMENT.SETGAMETIME: {	// Set Game Time			// "GTIM"
					float seconds = GetFloatFromStack();
					if(seconds < 0.0f) { seconds = 0.0f;}
					GameSpace.instance.updateCount = (int)(seconds * 30.0f);
				    break;
                }
                // Frame count variant of GTIM; a negative value is treated as 0.
                case STATEMENT.SETGAMETIMEFRAMES: {	// Set Game Time in Frames	// "GTIF"
					int frames = GetIntFromStack();
					if(frames < 0) { frames = 0;}
					GameSpace.instance.updateCount = frames;
				    break;
                }
                case STATEMENT.GETGAMETIMEFRAMES: {	// Get Game Time in Frames	// "GTMF"
					stack.Push(new Data(GameSpace.instance.updateCount));
				    break;
                }
                case STATEMENT.PAUSEGAME: {	// Pause Game				// "PAUZ"
					GameSpace.instance.paused = true;
				    break;
                }
                case STATEMENT.UNPAUSEGAME: {	// Un-Pause Game			// "PLAY"
					GameSpace.instance.paused = false;
				    break;
                }
                // Only the value 1 turns pause-time running on; any other value, including 2,
                // turns it off. The flag is checked at the very top of ProcessCommands.
                case STATEMENT.OPERATEWHILEPAUSED: {	// Operate While Paused		// "OWPZ"
					operateWhilePaused = GetIntFromStack() == 1;
				    break;
                }
                case STATEMENT.ISPAUSED: {	// Get Paused				// "PZED"
					stack.Push(new Data(GameSpace.instance.paused ? 1 : 0));
				    break;
                }
                case STATEMENT.USERCANCELED: {	// User Cancel?			// "UCAN"
					stack.Push(new Data(GameSpace.instance.userCancelAction ? 1 : 0));
				    break;
                }
                // An empty stack is treated as 0 and pushes 1. A float is compared exactly against
                // 0.0, so 0.0001 pushes 0. Any other type goes through GetInt before the test.
                case STATEMENT.EQ0: {	// Equal to 0.				// "EQ0 "
					Data val;
					if(stack.Count > 0) {
						val = stack.Pop();
					} else {
						val = new Data(0);
					}
					bool isZero = false;
					if(val.GetType() == Data.TYPE.FLOAT) {
						isZero = (val.GetFloat() == 0.0f);
					} else {
						isZero = (val.GetInt() == 0);
					}
					if(isZero) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // Same reading rules as EQ0, with the result inverted.
                case STATEMENT.NEQ0: {	// Not Equal to 0.			// "NEQ0"
					Data val;
					if(stack.Count > 0) {
						val = stack.Pop();
					} else {
						val = new Data(0);
					}
					bool isNotZero = false;
					if(val.GetType() == Data.TYPE.FLOAT) {
						isNotZero = (val.GetFloat() != 0.0f);
					} else {
						isNotZero = (val.GetInt() != 0);
					}
					if(isNotZero) {
						stack.Push(new Data(1));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.MAPWIDTH: {	// Map Width		// "MAPW"
					stack.Push(new Data(GameSpace.GAMESPACE_WIDTH));
				    break;
                }
                case STATEMENT.MAPHEIGHT: {	// Map Height		// "MAPH"
					stack.Push(new Data(GameSpace.GAMESPACE_HEIGHT));
				    break;
                }
                case STATEMENT.SCREENWIDTH: {	// Screen Width		// "SWID"
					stack.Push(new Data(Screen.width));
				    break;
                }
                case STATEMENT.SCREENHEIGHT: {	// Screen Height	// "SHGT"
					stack.Push(new Data(Screen.height));
				    break;
                }
                // Stores the count and restarts the counter. The break at the bottom of the loop
                // ends this call right after the increment, so the next run resumes on the command
                // after the DELAY. Zero or a negative count causes no pause. Inside AWAKE or
                // GAMELOADED the handler keeps running, but the stored delay still holds back the
                // ordinary run it hands back to.
                case STATEMENT.DELAY: {	// Delay				// "DLAY "
					delay = GetIntFromStack();
					currentDelayCount = 0;
				    break;
                }
                // Peek, not Pop: the value stays on the stack, and its type and all three
                // conversions are logged to the Unity console.
                case STATEMENT.DEBUG: {	// Debug				// "DBUG "
					if(stack.Count > 0) {
						Data d = stack.Peek();
						Debug.Log(d.GetType() + " " + d.GetInt() + " " + d.GetFloat() + " " + d.GetString());
					} else {
						Debug.Log("--EMPTY STACK--");
					}
				    break;
                }
                // TRAC and PRNT each pop one string; they differ only in calling
                // DebugText.LogMessage or DebugText.PrintMessage.
                case STATEMENT.TRACE: {	// Trace				// "TRAC"
					string trace = GetStringFromStack();
					DebugText.LogMessage(this, trace);
				    break;
                }
                case STATEMENT.PRINT: {	// Print				// "PRNT"
					string trace = GetStringFromStack();
					DebugText.PrintMessage(this, trace);
				    break;
                }
                // Enumerating a Stack goes from top to bottom, so inserting each item at position
                // 0 yields bottom-to-top text. A stack of "a", 1, "b" logs "a1b". The whole stack
                // is then cleared.
                case STATEMENT.TRACEALL: {	// Trace All			// "TRCA"
					StringBuilder trace = new StringBuilder();
					foreach(Data d in stack) {
						trace.Insert(0, d.GetString());
					}
					stack.Clear();
					DebugText.LogMessage(this, trace.ToString());
				    break;
                }
                case STATEMENT.PRINTALL: {	// Print All		// "PRNA"
					StringBuilder trace = new StringBuilder();
					foreach(Data d in stack) {
						trace.Insert(0, d.GetString());
					}
					stack.Clear();
					DebugText.PrintMessage(this, trace.ToString());
				    break;
                }
                // Same as TRCA, but each item is followed by a space, so the output ends with a
                // trailing space.
                case STATEMENT.TRACEALLSP: {	// Trace All with Space		// "TRCW"
					StringBuilder trace = new StringBuilder();
					foreach(Data d in stack) {
						trace.Insert(0, d.GetString() + " ");
					}
					stack.Clear();
					DebugText.LogMessage(this, trace.ToString());
				    break;
                }
                case STATEMENT.PRINTALLSP: {	// Print All With Space		// "PRNW"
					StringBuilder trace = new StringBuilder();
					foreach(Data d in stack) {
						trace.Insert(0, d.GetString() + " ");
					}
					stack.Clear();
					DebugText.PrintMessage(this, trace.ToString());
				    break;
                }
                // The top value is the last word printed, so the text reads in the order the
                // values were pushed. The 3, 4 and 5 forms extend this by one value each.
                case STATEMENT.TRACE2: {	// Trace 2						// "TR2 "
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace = trace2 + " " + trace1;
					DebugText.LogMessage(this, trace);
				    break;
                }
                case STATEMENT.PRINT2: {	// Print 2						// "PNT2"
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace = trace2 + " " + trace1;
					DebugText.PrintMessage(this, trace);
				    break;
                }
                case STATEMENT.TRACE3: {	// Trace 3						// "TR3 "
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace3 = GetStringFromStack();
					string trace = trace3 + " " + trace2 + " " + trace1;
					DebugText.LogMessage(this, trace);
				    break;
                }
                case STATEMENT.PRINT3: {	// Print 3						// "PNT3"
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace3 = GetStringFromStack();
					string trace = trace3 + " " + trace2 + " " + trace1;
					DebugText.PrintMessage(this, trace);
				    break;
                }
                case STATEMENT.TRACE4: {	// Trace 4						// "TR4 "
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace3 = GetStringFromStack();
					string trace4 = GetStringFromStack();
					string trace = trace4 + " " + trace3 + " " + trace2 + " " + trace1;
					DebugText.LogMessage(this, trace);
				    break;
                }
                case STATEMENT.PRINT4: {	// Print 4						// "PNT4"
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace3 = GetStringFromStack();
					string trace4 = GetStringFromStack();
					string trace = trace4 + " " + trace3 + " " + trace2 + " " + trace1;
					DebugText.PrintMessage(this, trace);
				    break;
                }
                case STATEMENT.TRACE5: {	// Trace 5						// "TR5 "
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace3 = GetStringFromStack();
					string trace4 = GetStringFromStack();
					string trace5 = GetStringFromStack();
					string trace = trace5 + " " + trace4 + " " + trace3 + " " + trace2 + " " + trace1;
					DebugText.LogMessage(this, trace);
				    break;
                }
                case STATEMENT.PRINT5: {	// Print 5						// "PNT5"
					string trace1 = GetStringFromStack();
					string trace2 = GetStringFromStack();
					string trace3 = GetStringFromStack();
					string trace4 = GetStringFromStack();
					string trace5 = GetStringFromStack();
					string trace = trace5 + " " + trace4 + " " + trace3 + " " + trace2 + " " + trace1;
					DebugText.PrintMessage(this, trace);
				    break;
                }
                // Lists the stack from top to bottom, one value per line with its type prefix, and
                // leaves the stack untouched. A value whose type is none of the four tested gets
                // no prefix.
                case STATEMENT.TRACESTACK: {	// Trace Stack					// "TRCS"
					StringBuilder allStacks = new StringBuilder();
					foreach(Data stackItem in stack) {
						StringBuilder sb = new StringBuilder();
						if(stackItem.GetType() == Data.TYPE.INT) {
							sb.Append("int: ");
						} else if(stackItem.GetType() == Data.TYPE.FLOAT) {
							sb.Append("float: ");
						} else if(stackItem.GetType() == Data.TYPE.STRING) {
							sb.Append("string: ");
						} else if(stackItem.GetType() == Data.TYPE.NULL) {
							sb.Append("null: ");
						}
						sb.Append(stackItem.GetString());
						sb.Append("\n");
						allStacks.Append(sb);
					}
					allStacks.Insert(0, "-- Stack Top --\n");
					allStacks.Append("-- Stack Bottom --\n");
					DebugText.LogMessage(this, allStacks.ToString());
				    break;
                }
                case STATEMENT.PRINTSTACK: {	// Trace Stack					// "PRNS"
					StringBuilder allStacks = new StringBuilder();
					foreach(Data stackItem in stack) {
						StringBuilder sb = new StringBuilder();
						if(stackItem.GetType() == Data.TYPE.INT) {
							sb.Append("int: ");
						} else if(stackItem.GetType() == Data.TYPE.FLOAT) {
							sb.Append("float: ");
						} else if(stackItem.GetType() == Data.TYPE.STRING) {
							sb.Append("string: ");
						} else if(stackItem.GetType() == Data.TYPE.NULL) {
							sb.Append("null: ");
						}
						sb.Append(stackItem.GetString());
						sb.Append("\n");
						allStacks.Append(sb);
					}
					allStacks.Insert(0, "-- Stack Top --\n");
					allStacks.Append("-- Stack Bottom --\n");
					DebugText.PrintMessage(this, allStacks.ToString());
				    break;
                }
                case STATEMENT.CLEARTRACELOG: {	// Clear Trace Log				// "CLRD"
					DebugText.ClearMessages();
				    break;
                }
                // Reads this script's own updateCount field, not GameSpace.instance.updateCount,
                // which GTMF reports.
                case STATEMENT.GETUPDATECOUNT: {	// Get Update Count	// "GUPD"
					stack.Push(new Data(updateCount));
				    break;
                }
                // Pops the upper bound first and the lower bound second. Pushing 5 and then 10
                // yields smaVal plus (int)(r times 5) with r below 1, so one of 5 through 9; the
                // upper bound itself is excluded.
                case STATEMENT.RANDINT: {	// Get Integer Random	// "RANI"
					int bigVal = GetIntFromStack();
					int smaVal = GetIntFromStack();
					int bigValMSmaVal = bigVal - smaVal;	// reuse below
					double dblRand = GameSpace.instance.RandDouble();	// 0 to < 1
					// Clamps a result of exactly 1.0 down so the product never reaches the full
					// range and the upper bound stays excluded.
					if(dblRand == 1.0) { dblRand = 0.99999; }
					int intRand = (int)(dblRand * bigValMSmaVal);
					stack.Push(new Data(smaVal + intRand));
				    break;
                }
                case STATEMENT.RANDFLOAT: {	// Get Float Random		// "RANF"
					stack.Push(new Data((float)GameSpace.instance.RandDouble()));
				    break;
                }
                // Each coordinate falls in 0 up to GRID_WIDTH or GRID_HEIGHT, exclusive. X is
                // pushed first, so y is on top.
                case STATEMENT.RANDCOORDS: {	// Get Integer Random Coordinates	// "RNCO"
					int randomX = (int)(GameSpace.instance.RandDouble() * GameSpace.GRID_WIDTH);
					int randomY = (int)(GameSpace.instance.RandDouble() * GameSpace.GRID_HEIGHT);
					stack.Push(new Data(randomX));
					stack.Push(new Data(randomY));
				    break;
                }
                // Samples a square of side 2*dist+1 around the centre and keeps the first point
                // that lies inside the map and within dist of the centre. For dist 2 at cell
                // (10,10), candidates run from 8 to 12 on each axis, and corners like (8,8) are
                // rejected by the circle test.
                case STATEMENT.RANDCOORDSINRANGE: {	// Get Random Coordinates in Range		// "RNCR"
					float dist = GetFloatFromStack();
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					float rangeDouble = dist * 2.0f + 1.0f;
					int tries = 0;
					bool give = false;
					while(!give) {
						int randomX = (int)(posX - dist + GameSpace.instance.RandDouble() * rangeDouble);
						int randomY = (int)(posY - dist + GameSpace.instance.RandDouble() * rangeDouble);
						if(randomX >= 0 && randomY >= 0 && randomX < GameSpace.GRID_WIDTH && randomY < GameSpace.LARGEGRID_HEIGHT
							&& Mathf.Sqrt((posX - randomX) * (posX - randomX) + (posY - randomY) * (posY - randomY)) <= dist) {
							stack.Push(new Data(randomX));
							stack.Push(new Data(randomY));
							// This break leaves the while loop, not the switch; the switch's own
							// break follows the loop.
							break;
						} else {
							++tries;
							// After 1001 rejected samples the centre cell itself is pushed, so the
							// case always produces two values even when no cell qualifies.
							if(tries > 1000) {
								stack.Push(new Data(posX));
								stack.Push(new Data(posY));
								give = true;
							}
						}
					}
				    break;
                }
                case STATEMENT.RANDXCOORD: {	// Get Integer Random X Coordinate		// "RNCX"
					int randomX = (int)(GameSpace.instance.RandDouble() * GameSpace.GRID_WIDTH);
					stack.Push(new Data(randomX));
				    break;
                }
                case STATEMENT.RANDYCOORD: {	// Get Integer Random Y Coordinate		// "RNCY"
					int randomY = (int)(GameSpace.instance.RandDouble() * GameSpace.GRID_HEIGHT);
					stack.Push(new Data(randomY));
				    break;
                }
                // baseUnit keeps pixel coordinates; GetCell converts each axis separately, and x
                // is pushed before y.
                case STATEMENT.CURRENTCOORDS: {	// Get Current Coordinates 			// "GCUR"
					stack.Push(new Data(GetCell(baseUnit.coordX)));	// Pixel to cell conversion
					stack.Push(new Data(GetCell(baseUnit.coordY)));
				    break;
                }
                case STATEMENT.CURRENTX: {	// Get Current X						// "GCRX"
					stack.Push(new Data(GetCell(baseUnit.coordX)));	// Pixel to cell conversion
				    break;
                }
                case STATEMENT.CURRENTY: {	// Get Current Y						// "GCRY"
					stack.Push(new Data(GetCell(baseUnit.coordY)));
				    break;
                }
                // Pops y, x and then the unit id, so a script pushes id, x and y. For a missing
                // unit the three values are still consumed and nothing changes.
                case STATEMENT.SETUNITCURRENTCOORDS: {	// Set Unit Current Coords	or Pixel	// "SUCC"
					int posY = GetIntFromStack();			// These items are always
					int posX = GetIntFromStack();			// in "cell coordinates".
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null) {
						um.coordX = GetWorldCoord(posX);		// Convert to Pixels.
						um.coordY = GetWorldCoord(posY);
					}
				    break;
                }
                // Same cell-to-pixel conversion as SUCC, applied to this script's own unit.
                case STATEMENT.SETCURRENTCOORDS: {	// Set Current Coords		// "SCUR"
					int posY = GetIntFromStack();			// These items are always
					int posX = GetIntFromStack();			// in "cell coordinates".
					baseUnit.coordX = GetWorldCoord(posX);	// Convert to Pixels.
					baseUnit.coordY = GetWorldCoord(posY);
				    break;
                }
                case STATEMENT.SETUNITCURRENTX: {	// Set Unit Current X		// "SUCX"
					int posX = GetIntFromStack();			// These items are always
					int unitID = GetIntFromStack();			// in "cell coordinates".
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null) {
						um.coordX = GetWorldCoord(posX);	// Convert to Pixels.
					}
				    break;
                }
                case STATEMENT.SETUNITCURRENTY: {	// Set Unit Current Y		// "SUCY"
					int posY = GetIntFromStack();			// These items are always
					int unitID = GetIntFromStack();			// in "cell coordinates".
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null) {
						um.coordY = GetWorldCoord(posY);	// Convert to Pixels.
					}
				    break;
                }
                case STATEMENT.SETCURRENTX: {	// Set Current X			// "SCRX"
					int posX = GetIntFromStack();			// These items are always
					baseUnit.coordX = GetWorldCoord(posX);	// in "cell coordinates".
				    break;
                }
                case STATEMENT.SETCURRENTY: {	// Set Current Y			// "SCRY"
					int posY = GetIntFromStack();			// These items are always
					baseUnit.coordY = GetWorldCoord(posY);	// in "cell coordinates".
				    break;
                }
                // Pushes raw pixel coordinates with no conversion, unlike GCUR.
                case STATEMENT.CURRENTPIXELCOORDS: {	// Get Current Coordinates in cell coordinates	// "IPCR"
					stack.Push(new Data(baseUnit.coordX));
					stack.Push(new Data(baseUnit.coordY));
				    break;
                }
                // Pushes x, y and z of the unit's transform, so z ends up on top.
                case STATEMENT.GETUNITTRANSFORMPOSITION: {	// Get Unit Transform Position	// "UTFP"
					stack.Push(new Data(baseUnit.transform.position.x));
					stack.Push(new Data(baseUnit.transform.position.y));
					stack.Push(new Data(baseUnit.transform.position.z));
				    break;
                }
                // Only units that are CommonUnits hold screen settings. For any other unit the
                // operand is still consumed and ignored; the same holds for the screen-coordinate
                // cases that follow.
                case STATEMENT.SETSCREENMODE: {	// Set Screen Mode
					int mode = GetIntFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenMode = (mode != 0);
					}
				    break;
                }
                case STATEMENT.SETSCREENCOORDS: {	// Set Screen Coordinates
					float y = GetFloatFromStack();
					float x = GetFloatFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenX = x;
						(baseUnit as CommonUnit).screenY = y;
					}
				    break;
                }
                case STATEMENT.SETSCREENCOORDX: {	// Set Screen Coordinate X
					float x = GetFloatFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenX = x;
					}
				    break;
                }
                case STATEMENT.SETSCREENCOORDY: {	// Set Screen Coordinate Y
					float y = GetFloatFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenY = y;
					}
				    break;
                }
                // Pixel input is stored as a fraction of the screen size, so x 960 on a 1920-wide
                // screen stores 0.5. A later change of screen size therefore moves the unit with
                // the screen.
                case STATEMENT.SETSCREENPIXELCOORDS: {	// Set Screen Pixel Coordinates
					int y = GetIntFromStack();
					int x = GetIntFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenX = ((float)x)/((float)Screen.width);
						(baseUnit as CommonUnit).screenY = ((float)y)/((float)Screen.height);
					}
				    break;
                }
                case STATEMENT.SETSCREENPIXELCOORDX: {	// Set Screen Pixel Coordinate X
					int x = GetIntFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenX = ((float)x)/((float)Screen.width);
					}
				    break;
                }
                case STATEMENT.SETSCREENPIXELCOORDY: {	// Set Screen Pixel Coordinate Y
					int y = GetIntFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).screenY = ((float)y)/((float)Screen.height);
					}
				    break;
                }
                // Pops bigType first and smaType second, but passes them in the order small, big.
                // The returned pixel position is divided by the screen size, so the result is
                // fractional like MSSP.
                case STATEMENT.GETBUILDSLOTSCREENCOORDS: {	// Get Build Slot Screen Coordinates		// "GBSC"
					int bigType = GetIntFromStack();
					int smaType = GetIntFromStack();
					Vector2 screenPos = GameSpace.instance.buildPanel.GetBuildSlotScreenCoord(smaType, bigType);
					stack.Push(new Data(screenPos.x / Screen.width));
					stack.Push(new Data(screenPos.y / Screen.height));
				    break;
                }
                // Pops the type first and then the button name. The result is fractional, as in
                // GBSC.
                case STATEMENT.GETCONTROLPANELBUTTONSCREENCOORDS: {	// Get Control Panel Button Screen Coordinates	// "GCPC"
					int type = GetIntFromStack();
					string buttonName = GetStringFromStack();
					Vector2 screenPos = GameSpace.instance.gameControls.GetControlPanelButtonScreenCoord(buttonName, type);
					stack.Push(new Data(screenPos.x / Screen.width));
					stack.Push(new Data(screenPos.y / Screen.height));
				    break;
                }
                case STATEMENT.GETTECHPANELVISIBLE: {	// Get Tech Panel Visibility					// "GTPV"
					stack.Push(new Data((GameSpace.instance.gameControls.techPanel.activeSelf) ? 1 : 0));
				    break;
                }
                case STATEMENT.SETTECHPANELVISIBLE: {	// Set Tech Panel Visibility					// "STPV"
					int visibility = GetIntFromStack();
					GameSpace.instance.gameControls.techPanel.SetActive(visibility != 0);
				    break;
                }
                // Pops y before x and pushes x before y, so a cell pair goes in and a pixel pair
                // comes out in the same order.
                case STATEMENT.CELLTOPIXEL: {	// Cell Coordinates to Screen Pixel Coordinates		// "CLPX"
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					float pixelX = GetWorldCoord(posX);
					float pixelY = GetWorldCoord(posY);
					stack.Push(new Data(pixelX));
					stack.Push(new Data(pixelY));
				    break;
                }
                // Inverse of CLPX: a pixel pair in, a cell pair out, with x pushed first.
                case STATEMENT.PIXELTOCELL: {	// Screen Pixel to Cell Coordinates	// "PXCL"
					float pixelY = GetFloatFromStack();
					float pixelX = GetFloatFromStack();
					float cellX = GetCell(pixelX);
					float cellY = GetCell(pixelY);
					stack.Push(new Data(cellX));
					stack.Push(new Data(cellY));
				    break;
                }
                // Pops y, x and the effect id. The returned GUID is the handle DSFX expects; -1
                // means no effect was created.
                case STATEMENT.CREATEEFFECT: {	// Create and Effect 		// "CRFX"
					float posY = GetFloatFromStack();		// These items are
					float posX = GetFloatFromStack();		// Pixel Coordinates.
					string id = GetStringFromStack();
					SimpleTKFrameAnimator anim = CreateEffect(id, posX, posY);
					if(anim == null) {
						stack.Push(new Data(-1));		// Could not create effect.
					} else {
						stack.Push(new Data(anim.GUID));	// Have a handle we can use.
					}
				    break;
                }
                // An id with no registered animator is ignored, so destroying an effect twice is
                // harmless here.
                case STATEMENT.DESTROYEFFECT: {	// Destroy an Effect 			// "DSFX"
					int id = GetIntFromStack();
					SimpleTKFrameAnimator anim = null;
					GameSpace.instance.simpleTKFrameAnimatorDictionary.TryGetValue(id, out anim);
					if(anim != null) {
						anim.Finished();
					}
				    break;
                }
                // Pops the flag, the range and the cell coordinates; any nonzero flag counts as
                // true. This case pushes nothing itself. GUIR, the ship form and GNIR all hand
                // their results over to a helper.
                case STATEMENT.GETALLUNITSINRANGE: {	// Get All Units In Range 	// "GUIR"
					int findType = GetIntFromStack();
					float distance = GetFloatFromStack();
					int posY = GetIntFromStack();			// These items are
					int posX = GetIntFromStack();			// Cell Coordinates.
					GetAllUnitsInRange(posX, posY, distance, findType != 0);	// handles update
				    break;
                }
                case STATEMENT.GETALLSHIPSINRANGE: {	// Get All Units In Range 	// "GUIR"
					int findType = GetIntFromStack();
					float distance = GetFloatFromStack();
					int posY = GetIntFromStack();			// These items are
					int posX = GetIntFromStack();			// Cell Coordinates.
					GetAllShipsInRange(posX, posY, distance, findType != 0);	// handles update
				    break;
                }
                case STATEMENT.GETNEARESTSHIPINRANGE: {	// Get Nearest Ship In Range 	// "GNIR"
					int findType = GetIntFromStack();
					float distance = GetFloatFromStack();
					int posY = GetIntFromStack();			// These items are
					int posX = GetIntFromStack();			// Cell Coordinates.
					GetNearestShipInRange(posX, posY, distance, findType != 0);	// handles update
				    break;
                }
                // Pops the value to match (an empty Data with a warning when the stack is empty)
                // and then the variable name. Each matching holder's UID is pushed, followed by
                // the number of matches, so a script reads the count first and then pops that many
                // UIDs.
                case STATEMENT.GETCORESWITHVAR: {	// Get CPRLCoreHolders w/Variables 	// "FVAR"
					Data targetVal;
					if(stack.Count > 0) {
						targetVal = stack.Pop();
					} else {
						targetVal = new Data();	// null type
						DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + cmd.lineNumber);
					}
					string varName = GetStringFromStack();
					HashSet<ICoreHolder> holders = GetCrplCoreHoldersWithVar(varName, targetVal);
					int j = 0;
					foreach(ICoreHolder holder in holders) {
						stack.Push(new Data(holder.UID));
						++j;
					}
					stack.Push(new Data(j));
				    break;
                }
                // The resource name is on top and the unit id under it.
                case STATEMENT.ADDSCRIPTTOUNIT: {	// Add Script to UnitManager Script		// "ADDS"
					string resource = GetStringFromStack();
					int unitID = GetIntFromStack();
					AddScriptToUnit(unitID, resource);
				    break;
                }
                // Pops value, script name, variable name and unit id, so a script pushes id, name,
                // script and value. An empty stack supplies an empty Data as the value.
                case STATEMENT.SETSCRIPTVAR: {	// Set a Var in UnitManager Script			// "SETV"
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data();	// An empty value for the var.
					}
					string script = GetStringFromStack();
					string varName = GetStringFromStack();
					int unitID = GetIntFromStack();
					SetScriptVar(unitID, varName, script, value);
				    break;
                }
                // Pushes whatever GetScriptVar returns for the id, variable and script given.
                case STATEMENT.GETSCRIPTVAR: {	// Get a Var in UnitManager Script			// "GETV"
					string script = GetStringFromStack();
					string varName = GetStringFromStack();
					int unitID = GetIntFromStack();
					Data value = GetScriptVar(unitID, varName, script);
					stack.Push(value);
				    break;
                }
                case STATEMENT.SELF: {	// UID of This Script						// "SEFU"
					// The UnitManager will assign the UID in AddScript().
					stack.Push(new Data(baseUnit.UID));
				    break;
                }
                // The attribute number is on top and the ship id under it. This case pushes
                // nothing itself; any result comes from GetShipAttribute.
                case STATEMENT.GETSHIPATTRIBUTE: {	// Get Ship Attribute			// "SHAG"
					int attr = GetIntFromStack();
					int shipId = GetIntFromStack();
					GetShipAttribute(shipId, attr);
				    break;
                }
                // The value is taken before the attribute and id. An empty stack substitutes an
                // empty Data and logs a warning naming the statement and line.
                case STATEMENT.SETSHIPATTRIBUTE: {	// Set Ship Attribute			// "SHAS"
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data();	// An empty value for the var.
						DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + cmd.lineNumber);
					}
					int attr = GetIntFromStack();
					int shipId = GetIntFromStack();
					SetShipAttribute(shipId, attr, value);
				    break;
                }
                // Same operand order as SHAG, applied to units through GetAttribute.
                case STATEMENT.GETATTRIBUTE: {	// Get UnitManager Attribute		// "UNAG"
					int attr = GetIntFromStack();
					int unitId = GetIntFromStack();
					GetAttribute(unitId, attr);
				    break;
                }
                case STATEMENT.SETATTRIBUTE: {	// Set UnitManager Attribute		// "UNAS"
					Data value;
					if(stack.Count > 0) {
						value = stack.Pop();
					} else {
						value = new Data();	// An empty value for the var.
						DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + cmd.lineNumber);
					}
					int attr = GetIntFromStack();
					int unitId = GetIntFromStack();
					SetAttribute(unitId, attr, value);
				    break;
                }
                // Reports the unit's GameObject name, or an empty string when no unit has that id.
                case STATEMENT.GETUNITTYPE: {	// Get UnitManager Type (faster than..)	// "GUTY"
					int unitId = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitId);
					if(unit != null) {
						stack.Push(new Data(unit.gameObject.name));
					} else {
						stack.Push(new Data(""));
					}
				    break;
                }
                // Pops file, image name and unit id; units that are not CommonUnits are skipped.
                case STATEMENT.SETIMAGE: {	// Set Image				// "SETI"
					string file = GetStringFromStack();
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						(um as CommonUnit).SetImage(file, name);
					}
				    break;
                }
                case STATEMENT.REMOVEIMAGES: {	// Remove Images			// "RMVI"
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						(um as CommonUnit).RemoveImages();
					}
				    break;
                }
                // Pops z, y, x, image name and unit id. The transform's localPosition is set, so
                // the position is relative to the image's parent. If any of the three values is
                // infinite, nothing is changed.
                case STATEMENT.SETIMAGEPOSITION: {	// Set Image Position		// "SEIP"
					float nz = GetFloatFromStack();			// These items are pixel coords!
					float ny = GetFloatFromStack();			// In absolute local position!
					float nx = GetFloatFromStack();
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(nx) && !float.IsInfinity(ny) && !float.IsInfinity(nz)) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							id.go.transform.localPosition = new Vector3(nx, ny, nz);
						}
					}
				    break;
                }
                // Only x is replaced; y and z are copied from the current local position. SIPY and
                // SIPZ do the same for their own axis.
                case STATEMENT.SETIMAGEPOSITIONX: {	// Set Image Position only X	// "SIPX"
					float nx = GetFloatFromStack();			// These items are pixel coords!
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(nx)) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							id.go.transform.localPosition = new Vector3(nx, id.go.transform.localPosition.y, id.go.transform.localPosition.z);
						}
					}
				    break;
                }
                case STATEMENT.SETIMAGEPOSITIONY: {	// Set Image Position only Y	// "SIPY"
					float ny = GetFloatFromStack();			// These items are pixel coords!
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(ny)) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							id.go.transform.localPosition = new Vector3(id.go.transform.localPosition.x, ny, id.go.transform.localPosition.z);
						}
					}
				    break;
                }
                case STATEMENT.SETIMAGEPOSITIONZ: {	// Set Image Position only Z	// "SIPZ"
					float nz = GetFloatFromStack();			// These items are pixel coords!
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(nz)) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							id.go.transform.localPosition = new Vector3(id.go.transform.localPosition.x, id.go.transform.localPosition.y, nz);
						}
					}
				    break;
                }
                // Pops the layer name, then the image name, then the unit id.
                case STATEMENT.SETIMAGELAYER: {	// Set Image Layer			// "SEIL"
					string layerName = GetStringFromStack();
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						(um as CommonUnit).SetSortingLayerName(name, layerName);
					}
				    break;
                }
                case STATEMENT.SETIMAGEORDER: {	// Set Image Order			// "SEIO"
					int ord = GetIntFromStack();
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						(um as CommonUnit).SetSortingOrder(name, ord);
					}
				    break;
                }
                // The angle arrives in radians and is converted to degrees for Unity: PI/2 becomes
                // 90. It is written to eulerAngles, the world-space rotation, with x and y set to
                // 0.
                case STATEMENT.SETIMAGEROTATION: {	// Set Image Rotation		// "SIMR"
					float angle = GetFloatFromStack();			// radians
					string name = GetStringFromStack();			// Negative values are counterclockwise (-PI..PI). There is no presuming clockwise.
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(angle)) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							// convert from radians to degrees.
							// 180.0/PI = 57.29578f
							id.go.transform.eulerAngles = new Vector3(0f, 0f, angle*57.29578f);
						}
					}
				    break;
                }
                // Pops y scale, x scale, image name and unit id. If either scale is infinite,
                // nothing is changed.
                case STATEMENT.SETIMAGESCALE: {	// Set Image Scale			// "SIMS"
					float y = GetFloatFromStack();				// y scale
					float x = GetFloatFromStack();				// x scale
					string name = GetStringFromStack();			// You can go negative for mirroring.
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(x) && !float.IsInfinity(y)) {
						(um as CommonUnit).SetScale(name, x, y);
					}
				    break;
                }
                case STATEMENT.SETIMAGESCALEX: {	// Set Image Scale X		// "SIXS"
					float x = GetFloatFromStack();				// x scale
					string name = GetStringFromStack();			// You can go negative for mirroring.
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(x)) {
						(um as CommonUnit).SetScaleX(name, x);
					}
				    break;
                }
                case STATEMENT.SETIMAGESCALEY: {	// Set Image Scale Y		// "SIYS"
					float y = GetFloatFromStack();				// y scale
					string name = GetStringFromStack();			// You can go negative for mirroring.
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit && !float.IsInfinity(y)) {
						(um as CommonUnit).SetScaleY(name, y);
					}
				    break;
                }
                // Pops alpha, blue, green and red, so a script pushes r, g, b, a in the 0 to 255
                // range; each is divided by 255, so 255 maps to 1.0 and 128 to about 0.502. Values
                // outside 0 to 255 are passed on unclamped.
                case STATEMENT.SETIMAGECOLOR: {	// Set Image Color			// "SICR"
					int a = GetIntFromStack();
					int b = GetIntFromStack();
					int g = GetIntFromStack();
					int r = GetIntFromStack();
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						(um as CommonUnit).SetColor(name, new Color((float)r/255.0f, (float)g/255.0f, (float)b/255.0f, (float)a/255.0f));
					}
				    break;
                }
                // Pushes x, y and z, with z on top. A missing image or a unit that is not a
                // CommonUnit still pushes three empty values, so the stack depth is the same
                // either way.
                case STATEMENT.GETIMAGEPOSITION: {	// Get Image Location		// "GEIP"
					string name = GetStringFromStack();			// These items are pixel coords!
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							stack.Push(new Data(id.go.transform.localPosition.x));
							stack.Push(new Data(id.go.transform.localPosition.y));
							stack.Push(new Data(id.go.transform.localPosition.z));
						} else {
							stack.Push(new Data());
							stack.Push(new Data());
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
						stack.Push(new Data());
						stack.Push(new Data());
					}
				    break;
                }
                case STATEMENT.GETIMAGEPOSITIONX: {	// Get Image Location X		// "GIPX"
					string name = GetStringFromStack();			// These items are pixel coords!
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							stack.Push(new Data(id.go.transform.localPosition.x));
						} else {
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                case STATEMENT.GETIMAGEPOSITIONY: {	// Get Image Location Y		// "GIPY"
					string name = GetStringFromStack();			// These items are pixel coords!
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							stack.Push(new Data(id.go.transform.localPosition.y));
						} else {
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                case STATEMENT.GETIMAGEPOSITIONZ: {	// Get Image Location Z		// "GIPZ"
					string name = GetStringFromStack();			// These items are pixel coords!
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							stack.Push(new Data(id.go.transform.localPosition.z));
						} else {
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                // A unit that is not a CommonUnit pushes an empty value in place of the layer
                // name.
                case STATEMENT.GETIMAGELAYER: {	// Get Image Layer			// "GETIL"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						stack.Push(new Data((um as CommonUnit).GetSortingLayerName(name)));
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                case STATEMENT.GETIMAGEORDER: {	// Get Image Order			// "GETIO"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						stack.Push(new Data((um as CommonUnit).GetSortingOrder(name)));
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                // Unity reports eulerAngles.z in the range 0 to 360, so the result lies in 0 to
                // 2*PI. A rotation set with SIMR to -PI/2 reads back as about 4.712.
                case STATEMENT.GETIMAGEROTATION: {	// Get Image Rotation		// "GIRX"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							// convert from degrees to radians.
							// PI/180.0 = 0.017453292
							stack.Push(new Data(id.go.transform.eulerAngles.z*0.017453292f));	// Radians.
						} else {
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                // Pushes x scale then y scale; the failure paths push two empty values so the
                // depth is the same either way.
                case STATEMENT.GETIMAGESCALE: {	// Get Image Scale			// "GISX"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							float xscale, yscale;
							(um as CommonUnit).GetScale(name, out xscale, out yscale);
							stack.Push(new Data(xscale));
							stack.Push(new Data(yscale));
						} else {
							stack.Push(new Data());
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
						stack.Push(new Data());
					}
				    break;
                }
                case STATEMENT.GETIMAGESCALEX: {	// Get Image Scale X		// "GISX"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							float xscale, yscale;
							(um as CommonUnit).GetScale(name, out xscale, out yscale);
							stack.Push(new Data(xscale));
						} else {
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                case STATEMENT.GETIMAGESCALEY: {	// Get Image Scale Y		// "GISY"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							float xscale, yscale;
							(um as CommonUnit).GetScale(name, out xscale, out yscale);
							stack.Push(new Data(yscale));
						} else {
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
					}
				    break;
                }
                // Each channel is scaled by 255 and truncated, so 0.5 reads back as 127. Red is
                // pushed first and alpha ends up on top; failures push four empty values.
                case STATEMENT.GETIMAGECOLOR: {	// Get Image Color			// "GICR"
					string name = GetStringFromStack();
					int unitID = GetIntFromStack();	
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um is CommonUnit) {
						CommonUnit.ImageData id = (um as CommonUnit).GetImageData(name);
						if(id != null) {
							Color c = id.go.GetComponent<CustomImageManager>().GetColor();
							// return as int values 0 to 255 bounded.
							stack.Push(new Data((int)(c.r*255.0f)));
							stack.Push(new Data((int)(c.g*255.0f)));
							stack.Push(new Data((int)(c.b*255.0f)));
							stack.Push(new Data((int)(c.a*255.0f)));
						} else {
							stack.Push(new Data());
							stack.Push(new Data());
							stack.Push(new Data());
							stack.Push(new Data());
						}
					} else {
						stack.Push(new Data());
						stack.Push(new Data());
						stack.Push(new Data());
						stack.Push(new Data());
					}
				    break;
                }
                // The complete flag makes the first of WINM and FAIL final; later calls to either
                // do nothing.
                case STATEMENT.WINMISSION: {	// Win Mission				// "WINM"
					if(!GameSpace.instance.missionStats.complete) {
						GameSpace.instance.MissionComplete(true);
					}
				    break;
                }
                case STATEMENT.FAILMISSION: {	// Fail Mission				// "FAIL"
					if(!GameSpace.instance.missionStats.complete) {
						GameSpace.instance.MissionComplete(false);
					}
				    break;
                }
                // Any nonzero value sets the flag.
                case STATEMENT.SETFAILONHQLOSS: {	// Set Fail on HQ Loss		// "FHQL"
					GameSpace.instance.failOnHQLoss = GetIntFromStack() != 0;
				    break;
                }
                case STATEMENT.GETFAILONHQLOSS: {	// Get Fail on HQ Loss		// "GHQL"
					stack.Push(new Data(GameSpace.instance.failOnHQLoss ? 1 : 0));
				    break;
                }
                case STATEMENT.SETHQJUMPTIME: {	// Set HQ Jump Time				// "HJMP"
					GameSpace.instance.hqJumpTime = GetIntFromStack();
				    break;
                }
                case STATEMENT.SETSHOWSPECIALENDING: {	// Set Show Special Ending	// "SSPE"
					GameSpace.instance.showSpecialEnding = GetIntFromStack() != 0;
				    break;
                }
                case STATEMENT.PLAYSOUND: {	// Play Sound				// "SOND"
					string sound = GetStringFromStack();
					CustomSounds.Play(sound);
				    break;
                }
                // CNSH and CNSP pass identical arguments except the last one.
                case STATEMENT.SHOWCONVERSATION: {	// Show Conversation					// "CNSH"
					string name = GetStringFromStack();
					GameSpace.instance.conversationsManager.ShowConversation(name, false, 2.0f, 8.0f, false);
				    break;
                }
                case STATEMENT.SHOWCONVERSATIONNOPAUSE: {	// Show Conversation	No Pause		// "CNSP"
					string name = GetStringFromStack();
					GameSpace.instance.conversationsManager.ShowConversation(name, false, 2.0f, 8.0f, true);
				    break;
                }
                // Pops inTime, outTime and the name, so a script pushes name, outTime and inTime,
                // and the two times are then passed in the order outTime, inTime.
                case STATEMENT.SHOWCONVERSATIONAUTOMODE: {	// Show Conversation Auto Mode			// "CNSA"
					float inTime = GetFloatFromStack();
					float outTime = GetFloatFromStack();
					string name = GetStringFromStack();
					GameSpace.instance.conversationsManager.ShowConversation(name, true, outTime, inTime, false);
				    break;
                }
                case STATEMENT.CLOSECONVERSATION: {	// Close Conversation					// "CNCL"
					string name = GetStringFromStack();
					GameSpace.instance.conversationsManager.CloseConversation(name);
				    break;
                }
                // Pops message, speaker number and conversation name, so a script pushes name,
                // person and message. An unknown conversation is ignored.
                case STATEMENT.ADDCONVERSATIONMESSAGE: {		// Add Message to Conversation		// "CNAD"
					string message = GetStringFromStack();
					int person = GetIntFromStack();
					string name = GetStringFromStack();
					Conversation convo = GameSpace.instance.conversationsManager.GetConversation(name);
					if(convo != null) {
						convo.AddPage(person, message);
					}
				    break;
                }
                case STATEMENT.CLEARCONVERSATION: {	// Clear Conversation			// "CNCR"
					string name = GetStringFromStack();
					Conversation convo = GameSpace.instance.conversationsManager.GetConversation(name);
					if(convo != null) {
						convo.ClearPages();
					}
				    break;
                }
                case STATEMENT.DESTROYCONVERSATION: {	// Destroy Conversation			// "CNDE"
					string name = GetStringFromStack();
					GameSpace.instance.conversationsManager.RemoveConversation(name);
				    break;
                }
                case STATEMENT.CONVERSATIONSHOWING: {	// Conversation Showing			// "CNSC"
					stack.Push(GameSpace.instance.conversationsManager.IsConversationShowing() ? new Data(1) : new Data(0));
				    break;
                }
                case STATEMENT.SPECIFICCONVERSATIONSHOWING: {	// Specific Conversation Showing	// "CNSS"
					string name = GetStringFromStack();
					stack.Push(GameSpace.instance.conversationsManager.IsSpecificConversationShowing(name) ? new Data(1) : new Data(0));
				    break;
                }
                // Only CommonUnits carry text; for any other unit the string is consumed and
                // dropped. The other text settings below follow the same rule.
                case STATEMENT.SETTEXT: {	// Set Text to Unit					// "SETT"
					string text = GetStringFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).text = text;
					}
				    break;
                }
                case STATEMENT.SETTEXTCOLOR: {	// Set Unit Text Color			// "SETC"
					int a = GetIntFromStack();
					int b = GetIntFromStack();
					int g = GetIntFromStack();
					int r = GetIntFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).textColor = new Color((float)r/255.0f, (float)g/255.0f, (float)b/255.0f, (float)a/255.0f);
					}
				    break;
                }
                case STATEMENT.SETTEXTSIZE: {	// Set Unit Text Size			// "SETS"
					float size = GetFloatFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).textSize = size;
					}
				    break;
                }
                case STATEMENT.SETTEXTX: {	// Set Unit Text X				// "SEXT"
					float x = GetFloatFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).textX = x;
					}
				    break;
                }
                case STATEMENT.SETTEXTY: {	// Set Unit Text Y				// "SETY"
					float y = GetFloatFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).textY = y;
					}
				    break;
                }
                // The value is stored as given, with no conversion.
                case STATEMENT.SETTEXTROTATION: {	// Set Unit Text Rotation		// "SETR"
					float angle = GetFloatFromStack();	// In radians.
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).textRotation = angle;
					}
				    break;
                }
                case STATEMENT.SETTEXTORDER: {	// Set Unit Text Order			// "SETO"
					int order = GetIntFromStack();
					if(baseUnit is CommonUnit) {
						(baseUnit as CommonUnit).textOrder = order;
					}
				    break;
                }
                // Pops y, x and the message. The two-character sequences backslash-n and
                // backslash-t in the text become a real newline and tab. A message shown this way
                // cannot be dismissed by the player; MSGD is the dismissible form.
                case STATEMENT.SHOWMESSAGE: {	// Show Message NOT Dismissible.	// "MSGS"
					GameSpace.instance.messageY = GetFloatFromStack();
					GameSpace.instance.messageX = GetFloatFromStack();
					string msg = GetStringFromStack();
					msg = msg.Replace("\\n", "\n");
					msg = msg.Replace("\\t", "\t");
					GameSpace.instance.message = msg;
					GameSpace.instance.messageDismissible = false;
				    break;
                }
                case STATEMENT.SHOWMESSAGEDISMISSIBLE: {	// Show Message	Dismissible	// "MSGD"
					GameSpace.instance.messageY = GetFloatFromStack();
					GameSpace.instance.messageX = GetFloatFromStack();
					string msg = GetStringFromStack();
					msg = msg.Replace("\\n", "\n");
					msg = msg.Replace("\\t", "\t");
					GameSpace.instance.message = msg;
					GameSpace.instance.messageDismissible = true;
				    break;
                }
                // Read-and-clear: the flag is reset after being read, so a second read after one
                // dismissal gives 0.
                case STATEMENT.WASMESSAGEDISMISSED: {	// Was Message Dismissed		// "MSGW"
					stack.Push(new Data(GameSpace.instance.messageDismissed ? 1 : 0));
					GameSpace.instance.messageDismissed = false;	// just once
				    break;
                }
                // Pops the click flag, rotation, y, x and name. The name is prefixed so arrows
                // have their own namespace. Fractional x and y are scaled to pixels (0.5 on a
                // 1080-high screen gives 540) and placed at depth -99. The rotation is multiplied
                // by PI/180, so 90 becomes about 1.5708.
                case STATEMENT.CREATEINDICATORARROW: {	// Create Indicator Arrow	// "INDC"
					int canClick = GetIntFromStack();
					float rot = GetFloatFromStack();
					float y = GetFloatFromStack();
					float x = GetFloatFromStack();
					string name = GetStringFromStack();
					IndicatorArrow arrow = IndicatorArrow.Create("indicatorarrow_" + name, canClick != 0);
					if(arrow != null) {
						// set position and rotation
						arrow.position = new Vector3(x*Screen.width, y*Screen.height, -99.0f);
						arrow.rotation = rot*0.017453292f;
					}
				    break;
                }
                // Uses the same name prefix as INDC, so the plain name given to INDC also finds
                // the arrow here.
                case STATEMENT.DESTROYINDICATORARROW: {	// Destroy Indicator Arrow	// "INDD"
					string name = GetStringFromStack();
					IndicatorArrow.Destroy("indicatorarrow_" + name);
				    break;
                }
                // Takes fractional screen coordinates and scales them to pixels at depth -99, as
                // INDC does.
                case STATEMENT.SETINDICATORARROWPOSITION: {	// Set Indicator Arrow Pos	// "INDP"
					float y = GetFloatFromStack();
					float x = GetFloatFromStack();
					string name = GetStringFromStack();
					IndicatorArrow.SetPosition("indicatorarrow_" + name, new Vector3(x*Screen.width, y*Screen.height, -99.0f));
				    break;
                }
                // The rotation is passed to SetRotation as given, without the degree factor that
                // INDC applies.
                case STATEMENT.SETINDICATORARROWROTATION: {	// Set Indicator Arrow Rot	// "INDR"
					float rot = GetFloatFromStack();
					string name = GetStringFromStack();
					IndicatorArrow.SetRotation("indicatorarrow_" + name, rot);
				    break;
                }
                // Channels are given 0 to 255 and pushed in r, g, b, a order, as in SICR.
                case STATEMENT.SETINDICATORARROWCOLOR: {	// Set Indicator Arrow Color	// "INDR"
					int a = GetIntFromStack();
					int b = GetIntFromStack();
					int g = GetIntFromStack();
					int r = GetIntFromStack();
					string name = GetStringFromStack();
					IndicatorArrow.SetColor("indicatorarrow_" + name, new Color((float)r/255.0f, (float)g/255.0f, (float)b/255.0f, (float)a/255.0f));
				    break;
                }
                // Pops y1, x1, y2 and x2, so a script pushes x2, y2, x1, y1. Since distance is
                // symmetric, the points can be pushed in either order: (0,0) and (3,4) give 5.
                case STATEMENT.DISTANCE: {	// Distance ( x1 y1 x2 y2 -- distance)	// "DIST"
					float y1 = GetFloatFromStack();
					float x1 = GetFloatFromStack();
					float y2 = GetFloatFromStack();
					float x2 = GetFloatFromStack();
					float distance = Mathf.Sqrt((x2 - x1)*(x2 - x1) + (y2 - y1)*(y2 - y1));
					stack.Push(new Data(distance));
				    break;
                }
                // Both angles are converted to degrees for Util.AngleSpan, and the span it returns
                // is converted back to radians.
                case STATEMENT.SHORTESTANGLE: {	// Shortest Angle ( ang1 ang2 -- angle)	// "SANG"
					float ang2 = GetFloatFromStack();
					float ang1 = GetFloatFromStack();
					// convert to degrees
					ang2 *= 57.29578f;
					ang1 *= 57.29578f;
					float span = Util.AngleSpan(ang1, ang2);
					// convert back to radians.
					span *= 0.017453292f;
					stack.Push(new Data(span));
				    break;
                }
                // The top string goes last: "a" then "b" gives "ab".
                case STATEMENT.CONCAT: {	// Concat (str1 str2 -- str1str2)					// "SCAT"
					string str2 = GetStringFromStack();
					string str1 = GetStringFromStack();
					string str = str1 + str2;
					stack.Push(new Data(str));
				    break;
                }
                // Pops length, start index and string. Any negative value, or a range running past
                // the end, pushes "" instead of throwing: "hello", 1, 3 gives "ell", while
                // "hello", 3, 5 gives "".
                case STATEMENT.SUBSTRING: {	// SubString (str start length -- substr)		// "SUBS"
					int length = GetIntFromStack();
					int startIndex = GetIntFromStack();
					string str = GetStringFromStack();
					if(startIndex < 0 || length < 0 || startIndex+length > str.Length) {
						stack.Push(new Data(""));	// nothing.
					} else {
						stack.Push(new Data(str.Substring(startIndex, length)));
					}
				    break;
                }
                // Tests whether the lower string begins with the top one: "hello" and then "he"
                // pushes 1.
                case STATEMENT.STARTSWITH: {	// Starts With (str1 str2 -- bool)				// "STSW"
					string str2 = GetStringFromStack();
					string str1 = GetStringFromStack();
					stack.Push(new Data((str1.StartsWith(str2)) ? 1 : 0));
				    break;
                }
                case STATEMENT.ENDSWITH: {	// Ends With (str1 str2 -- bool)				// "ENSW"
					string str2 = GetStringFromStack();
					string str1 = GetStringFromStack();
					stack.Push(new Data((str1.EndsWith(str2)) ? 1 : 0));
				    break;
                }
                // Every character of the separator string acts as a separator, so "a,b;c" split on
                // ",;" gives a, b and c. Empty pieces are kept: "a,,b" gives a, an empty string
                // and b. An empty separator makes String.Split break on whitespace instead.
                case STATEMENT.SPLIT: {	// Split (str char -- list)				// "SPLT"
					string c = GetStringFromStack();	// Grab split string.
					string d = GetStringFromStack();	// Grab string to split.
					string[] splits = d.Split(c.ToCharArray());
					List<Data> splitList = new List<Data>();
					foreach(string s in splits) {
						splitList.Add(new Data(s));
					}
					stack.Push(new Data(splitList));
				    break;
                }
                // Produces one single-character string per char: "abc" gives "a", "b", "c". An
                // empty string gives an empty list.
                case STATEMENT.STRINGTOLIST: {	// String To Char List (str -- listofchars)				// "STLI"
					string s = GetStringFromStack();	// Grab string to split.
					List<Data> splitList = new List<Data>();
					for(int n = 0; n < s.Length; ++n) {
						splitList.Add(new Data(s.Substring(n, 1)));
					}
					stack.Push(new Data(splitList));
				    break;
                }
                case STATEMENT.STRINGLENGTH: {	// String Length				// "LSTR"
					string s = GetStringFromStack();
					stack.Push(new Data(s.Length));
				    break;
                }
                case STATEMENT.TOUPPER: {	// String to Upper				// "UPPR"
					string s = GetStringFromStack();
					stack.Push(new Data(s.ToUpper()));
				    break;
                }
                case STATEMENT.TOLOWER: {	// String to Lower				// "LOWR"
					string s = GetStringFromStack();
					stack.Push(new Data(s.ToLower()));
				    break;
                }
                // Pops the replacement, the search text and the original, so a script pushes
                // original, search and replacement. The empty-search test is needed because
                // String.Replace throws on an empty search string; in that case the original is
                // pushed back as it was.
                case STATEMENT.STRINGREPLACE: {	// String Replace				// "STRR"
					string target = GetStringFromStack();
					string search = GetStringFromStack();
					string org = GetStringFromStack();
					if(search == string.Empty) {
						// nothing.
						stack.Push(new Data(org));
					} else {
						stack.Push(new Data(org.Replace(search, target)));
					}
				    break;
                }
                // A negative value is treated as 0. The timer counts down once per call at the top
                // of ProcessCommands, so reading TIM0 in the same call that set it returns the
                // full value. TMR1 to TMR3 work the same way on their own slots.
                case STATEMENT.SETTIMER0: {	// Set Timer 0		// "TMR0"
					int timerVal = GetIntFromStack();
					if(timerVal < 0) { timerVal = 0;}
					timers[0] = timerVal;
				    break;
                }
                case STATEMENT.SETTIMER1: {	// Set Timer 1		// "TMR1"
					int timerVal = GetIntFromStack();
					if(timerVal < 0) { timerVal = 0;}
					timers[1] = timerVal;
				    break;
                }
                case STATEMENT.SETTIMER2: {	// Set Timer 2		// "TMR2"
					int timerVal = GetIntFromStack();
					if(timerVal < 0) { timerVal = 0;}
					timers[2] = timerVal;
				    break;
                }
                case STATEMENT.SETTIMER3: {	// Set Timer 3		// "TMR3"
					int timerVal = GetIntFromStack();
					if(timerVal < 0) { timerVal = 0;}
					timers[3] = timerVal;
				    break;
                }
                // Reports the remaining count for each slot, which stays at 0 once it has run out.
                case STATEMENT.GETTIMER0: {	// Get Timer 0		// "TIM0"
					stack.Push(new Data(timers[0]));
				    break;
                }
                case STATEMENT.GETTIMER1: {	// Get Timer 1		// "TIM1"
					stack.Push(new Data(timers[1]));
				    break;
                }
                case STATEMENT.GETTIMER2: {	// Get Timer 2		// "TIM2"
					stack.Push(new Data(timers[2]));
				    break;
                }
                case STATEMENT.GETTIMER3: {	// Get Timer 3		// "TIM3"
					stack.Push(new Data(timers[3]));
				    break;
                }
                case STATEMENT.ISEDITMODE: {	// Is in Edit Mode?	// "ISED"
		        	stack.Push(new Data(GameSpace.editMode ? 1 : 0));
				    break;
                }
                // A FUNC differs from a LABEL in that the function is a subroutine. Thus, it needs
                // a return address. It doesn't preclude getting a return address by other means, of
                // course. To manage the address of the next command index and the alleged return 
                // address a STACK is used instead of a back-linked list.
                case STATEMENT.FUNC: {	// Function			// "FUNC"
					// Executing a FUNC marker means control has run off the end of a function body
					// or reached the function definitions during the main pass. With a caller on
					// record it acts as a return. Otherwise the index is set to commands.Count, so
					// the increment ends the run and wraps.
					if(callStack.Count == 0) {
						currentCommandIndex = commands.Count;	// End of Script.
					} else {
						currentCommandIndex = callStack.Pop();
					}
				    break;
                }
                // The CALL's own index goes on callStack and execution jumps to the FUNC marker;
                // the increment then enters the first body command. On return, the popped index is
                // incremented, so execution resumes after the CALL. Upper-casing the name matches
                // the upper-case keys such as "AWAKE" that funcTable is read with.
                case STATEMENT.CALL: {	// Call				// "CALL"
					callStack.Push(currentCommandIndex);
					currentCommandIndex = funcTable[cmd.data.GetString().ToUpper()];
				    break;
                }
                case STATEMENT.RETURN: {	// Return			// "RETN"
					// When cmd.data is set, it is only used to see which command sits at that
					// index. The loop state of an enclosing while or counted loop is dropped
					// there, as BREAK does, and the index itself is overwritten just below by the
					// return.
					if(cmd.data != null) {
						currentCommandIndex = cmd.data.GetInt();
						if(currentCommandIndex < commands.Count) {
							if(commands[currentCommandIndex].statement == STATEMENT.ENDWHILE) {
								whileStack.Pop();
							} else if(commands[currentCommandIndex].statement == STATEMENT.LOOP) {
								if(loopStack.Count > 2) {	// Failsafe. If we end using BREAK or RETURN.
									loopStack.Pop();	// comand
									loopStack.Pop();	// limit
									loopStack.Pop();	// index					
								}
							}
						}
					}
					// With no caller, a RETURN ends the run the same way a bare FUNC marker does.
					if(callStack.Count == 0) {
						currentCommandIndex = commands.Count;	// End of Script.
					} else {
						currentCommandIndex = callStack.Pop();
					}
				    break;
                }
				// The unit-attribute constants push the same numbers that the UNG and UNS shortcut
				// cases pass to GetAttribute and SetAttribute. Pushing a unit id and then C02
				// before UNAG reads the same attribute as GETUNITISENEMY.
				case STATEMENT.CONST_LATHETARGETS: {		// CONST lathetargets		// "C00 "
					stack.Push(new Data(0));
				    break;
                }
				case STATEMENT.CONST_CREATEENERGYSOURCEWHENDESTROYED: {		// CONST createenergysourcewhendestroyed	// "C01 "
					stack.Push(new Data(1));
				    break;
                }
				case STATEMENT.CONST_CREATEAMPGEMWHENDESTROYED: {			// CONST createampgemwhendestroyed			// "C04 "
					stack.Push(new Data(4));
				    break;
                }
				case STATEMENT.CONST_ISENEMY: {			// CONST isenemy		// "C02 "
					stack.Push(new Data(2));
				    break;
                }
				case STATEMENT.CONST_GROWSTRUC: {		// CONST shouldgrowstruc	// "C03 "
					stack.Push(new Data(3));
				    break;
                }
				case STATEMENT.CONST_CREATEFOOTPRINT: {		// CONST createfootprint	// "C05 "
					stack.Push(new Data(5));
				    break;
                }
				case STATEMENT.CONST_MISSIONGOAL: {		// CONST ismissiongoal		// "C06 "
					stack.Push(new Data(6));
				    break;
                }
				case STATEMENT.CONST_TAKEMAPSPACE: {		// CONST occupiesmapspace	// "C07 "
					stack.Push(new Data(7));
				    break;
                }
				case STATEMENT.CONST_ISBUILDING: {		// CONST isbuilding		// "C08 "
					stack.Push(new Data(8));
				    break;
                }
				case STATEMENT.CONST_ISDESTROYED: {
					stack.Push(new Data(9));			// dead				// "C09 "
				    break;
                }
				// CS0 to CS5 push the attribute numbers 0 to 5 used with GetShipAttribute,
				// matching the SPG0 to SPG5 shortcuts.
				case STATEMENT.CONST_SHIP_ISENEMY: {
					stack.Push(new Data(0));			// INT constant		// "CS0 "
				    break;
                }
				case STATEMENT.CONST_SHIP_HULLSIZE: {
					stack.Push(new Data(1));			// INT constant		// "CS1 "
				    break;
                }
				case STATEMENT.CONST_SHIP_HULLBUILT: {
					stack.Push(new Data(2));			// INT constant		// "CS2 "
				    break;
                }
				case STATEMENT.CONST_SHIP_CMCOST: {
					stack.Push(new Data(3));			// INT constant		// "CS3 "
				    break;
                }
				case STATEMENT.CONST_SHIP_CMBUILTAMT: {
					stack.Push(new Data(4));			// INT constant		// "CS4 "
				    break;
                }
				case STATEMENT.CONST_SHIP_ISCONNECTEDTOENERGYMINE: {
					stack.Push(new Data(5));			// INT constant		// "CS5 "
				    break;
                }
				case STATEMENT.CONST_COORDX: {
					stack.Push(new Data(10));			// INT constant	// "C10 "
				    break;
                }
				case STATEMENT.CONST_COORDY: {
					stack.Push(new Data(11));			// INT constant	// "C11 "
				    break;
                }
				case STATEMENT.CONST_PIXELCOORDX: {
					stack.Push(new Data(12));			// INT constant	// "C12 "
				    break;
                }
				case STATEMENT.CONST_PIXELCOORDY: {
					stack.Push(new Data(13));			// INT constant	// "C13 "
				    break;
                }
				case STATEMENT.CONST_RECEIVESPACKETS: {
					stack.Push(new Data(14));			// INT constant	// "C14 "
				    break;
                }
				// G00 to G06 push exactly the type range 0 to 6 that SIGN and the particle and
				// bond oscillation setters accept.
				case STATEMENT.SIGNAL_NONE: {
					stack.Push(new Data(0));			// INT constant	// "G00 "
				    break;
                }
				case STATEMENT.SIGNAL_SINE: {
					stack.Push(new Data(1));			// INT constant	// "G01 "
				    break;
                }
				case STATEMENT.SIGNAL_SQUARE: {
					stack.Push(new Data(2));			// INT constant	// "G02 "
				    break;
                }
				case STATEMENT.SIGNAL_TRIANGLE: {
					stack.Push(new Data(3));			// INT constant	// "G03 "
				    break;
                }
				case STATEMENT.SIGNAL_SAWTOOTH: {
					stack.Push(new Data(4));			// INT constant	// "G04 "
				    break;
                }
				case STATEMENT.SIGNAL_RANDOM: {
					stack.Push(new Data(5));			// INT constant	// "G05 "
				    break;
                }
				case STATEMENT.SIGNAL_CONSTANT: {
					stack.Push(new Data(6));			// INT constant	// "G06 "
				    break;
                }
				case STATEMENT.ISUNIT: {
					// Pushes 1 when the script is attached to a UnitManager and 0 for any other
					// holder.
					stack.Push(new Data(baseUnit is UnitManager ? 1 : 0));		// INT constant	// "ISUN"
				    break;
                }
				// Pops the death flag first and then the particle id; any nonzero flag counts as
				// true.
				case STATEMENT.DESTROYPARTICLE: {
					int death = GetIntFromStack();
					int particleId = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleId);
					if(particle != null) {
						particle.DestroyParticle(death != 0, false);
					}
					// if not a particle, must have been destroyed already etc.
				    break;
                }
				// A missing bond id is ignored.
				case STATEMENT.DESTROYBOND: {		// "DSTB"
					int bondId = GetIntFromStack();
					Bond linkToRemove = Bond.GetBondByUID(bondId);
					if(linkToRemove != null) {
						linkToRemove.RemoveBond();
					}
				    break;
                }
				// Pops y, x and the unit type name. Cell coordinates are clamped into the grid, so
				// -5 becomes 0 and GRID_WIDTH+2 becomes GRID_WIDTH-1. The unit is then placed at
				// the centre of that cell, index times GRID_SIZE plus GRID_SIZEHALF. Pushes the
				// new UID, or -1 when the type could not be created.
				case STATEMENT.CREATEUNIT: {		// "CRUN"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					string unitType = GetStringFromStack();
					UnitManager unit = UnitManager.CreateUnit(unitType);
					if(unit != null) {
						if(posX < 0) { posX = 0; } else if(posX >= GameSpace.GRID_WIDTH) { posX = GameSpace.GRID_WIDTH - 1; }
						if(posY < 0) { posY = 0; } else if(posY >= GameSpace.GRID_HEIGHT) { posY = GameSpace.GRID_HEIGHT - 1; }
						unit.transform.position = new Vector3(posX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, posY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, unit.transform.position.z);
						stack.Push(new Data(unit.UID));
					} else {
						stack.Push(new Data(-1));
					}
				    break;
                }
				// Only the value 1 passes false to DestroyUnit; any other value, including 0 and
				// 2, passes true.
				case STATEMENT.DESTROYUNIT: {		// "DSUN"
					int vanish = GetIntFromStack();
					int unitId = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitId);
					if(unit != null) {
						unit.DestroyUnit(vanish != 1);
					}
				    break;
                }
				case STATEMENT.SETUNITISGOAL: {		// "UGOL"
					int onOff = GetIntFromStack();
					int unitId = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitId);
					if(unit != null) {
						unit.isGoal = (onOff != 0);
					}
				    break;
                }
				case STATEMENT.GETUNITISGOAL: {		// "GUGL"
					int unitId = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitId);
					if(unit != null) {
						stack.Push(new Data(unit.isGoal ? 1 : 0));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// An id with no live unit counts as destroyed and pushes 1.
				case STATEMENT.UNITISDESTROYED: {	// "UNDD"
					int unitId = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitId);
					if(unit == null) {
						// if the unit doesn't exist, it was destroyed.
						stack.Push(new Data(1));	// 1 means yes.
					} else {
						stack.Push(new Data(unit.dead ? 1 : 0));
					}
				    break;
                }
				// Pops the enemy flag, the particle id and the cannon unit id. Init runs only for
				// a live particle and a unit that is a CannonShot. The unit's enemy field becomes
				// true only when the flag is 0.
				case STATEMENT.INITCANNONSHOT: {	// "ICNS"
					int fromenemy = GetIntFromStack();
					int particleId = GetIntFromStack();
					int cannonIid = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleId);
					if(particle != null && !particle.dead) {
						UnitManager unit = UnitManager.GetUnitByUID(cannonIid);
						if(unit != null && unit is CannonShot) {
							(unit as CannonShot).Init(particle);
							unit.enemy = (fromenemy == 0);
						}
					}
				    break;
                }
				// Before Init, the missile is turned to face the particle: Atan2(dy, dx) converted
				// to degrees. A particle straight above the missile gives 90. The enemy field
				// follows the same flag rule as ICNS.
				case STATEMENT.INITMISSILE: {		// "IMSL"
					int fromenemy = GetIntFromStack();
					int particleId = GetIntFromStack();
					int missileIid = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleId);
					if(particle != null && !particle.dead) {
						UnitManager unit = UnitManager.GetUnitByUID(missileIid);
						if(unit != null && unit is Missile) {
							Vector3 direction = particle.position - unit.transform.position;
							float angle = Mathf.Atan2(direction.y, direction.x)*57.29578f;
							unit.transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);
							(unit as Missile).Init(particle);
							unit.enemy = (fromenemy == 0);
						}
					}
				    break;
                }
				// Pops the compile flag, y, x and the ship id. Coordinates are clamped to the grid
				// as in CRUN, and any flag above 0 counts as true.
				case STATEMENT.MOVESHIP: {			// "MOSH"
					int comp = GetIntFromStack();	// comp flag 0 = not compile, 1 = compile and run..
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						if(posX < 0) { posX = 0; } else if(posX >= GameSpace.GRID_WIDTH) { posX = GameSpace.GRID_WIDTH - 1; }
						if(posY < 0) { posY = 0; } else if(posY >= GameSpace.GRID_HEIGHT) { posY = GameSpace.GRID_HEIGHT - 1; }
						(destShip as CommandModule).MoveTo(posX, posY, comp > 0, true);
					}
				    break;
                }
				// Cell-coordinate form; RSTP below takes pixel coordinates and calls
				// RotateToPrecise.
				case STATEMENT.ROTATESHIPTOCELL: {	// "RSTC"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						(destShip as CommandModule).RotateTo(posX, posY);
					}
				    break;
                }
				case STATEMENT.ROTATESHIPTOPIXEL: {	// "RSTP"
					float posY = GetFloatFromStack();	// pixel
					float posX = GetFloatFromStack();	// pixel
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						(destShip as CommandModule).RotateToPrecise(posX, posY);
					}
				    break;
                }
				// The angle is passed straight to SetTargetRotation, in radians; ROTS multiplies
				// by PI/180 first, so 180 there becomes PI.
				case STATEMENT.ROTATESHIP: {	// "RTSH"
					float ang = GetFloatFromStack();
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						(destShip as CommandModule).SetTargetRotation(ang);
					}
				    break;
                }
				case STATEMENT.ROTATESHIPDEGREES: {	// "ROTS"
					float ang = GetFloatFromStack();
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						(destShip as CommandModule).SetTargetRotation(ang*0.017453292f);
						// 57.29578f = 180.0f/PI;
						// 0.017453292f = PI/180.0f do it this way for more precision.
					}
				    break;
                }
				// Three outcomes: -1 for no such ship or a cell outside the ship's hull grid, 0
				// for an empty grid slot, and otherwise the hull section's type as an int.
				case STATEMENT.GETSHIPHULLSECTION: {	// "GTHS"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						HullSection[,] destGrid = (destShip as CommandModule).shipPlan.GetHullSections();
						if(posX < 0 || posY < 0 || posX >= destGrid.GetLength(0) || posY >= destGrid.GetLength(1)) {
							stack.Push(new Data(-1));	// no such hull section.
						} else {
							HullSection hs = destGrid[posX, posY];
							if(hs == null) {
								stack.Push(new Data(0));	// no such hull section.
							} else {
								stack.Push(new Data((int)hs.hullType));	// type of hull section.
							}
						}
					} else {
						stack.Push(new Data(-1));	// no such ship
					}
				    break;
                }
				// Reports 1 for a hull section that is no longer building, and 0 for a section
				// still building, an empty or out-of-range slot, or a missing ship.
				case STATEMENT.GETSHIPHULLSECTIONBUILT: {	// "GTHB"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						HullSection[,] destGrid = (destShip as CommandModule).shipPlan.GetHullSections();
						if(posX < 0 || posY < 0 || posX >= destGrid.GetLength(0) || posY >= destGrid.GetLength(1)) {
							stack.Push(new Data(0));	// 0 false. not built
						} else {
							HullSection hs = destGrid[posX, posY];
							if(hs == null) {
								stack.Push(new Data(0));	// 0 false. not built
							} else {
								stack.Push(new Data(hs.isBuilding ? 0 : 1));	// IMPORTANT! We're giving a boolean (backwards) here NOT an amount built.
							}
						}
					} else {
						stack.Push(new Data(0));	// 0 false. not built
					}
				    break;
                }
				// Slots are numbered 0 to 23. The type sets two flags: 0 gives false and false, 1
				// gives true and false, 2 or more gives true and true, and a negative value gives
				// true and false.
				case STATEMENT.DELETESHIPFROMSLOT: {	// "DLSS"
					int type = GetIntFromStack();
					int slot = GetIntFromStack();
					if(slot >= 0 && slot <= 23) {
						GameSpace.instance.buildPanel.DeleteBuildButton(slot, (type != 0), (type >  1));
					}
				    break;
                }
				// A slot outside 0 to 23 pushes -1.
				case STATEMENT.GETSHIPFROMSLOT: {		// "GSFS"
					int slot = GetIntFromStack();
					if(slot >= 0 && slot <= 23) {
						stack.Push(new Data(GameSpace.instance.buildPanel.GetShipFromSlot(slot)));
					} else {
						stack.Push(new Data(-1));
					}
				    break;
                }
				case STATEMENT.GETSLOTFROMSHIP: {	// "GSSF"
					int shipId = GetIntFromStack();
					stack.Push(new Data(GameSpace.instance.buildPanel.GetSlotFromShip(shipId)));
				    break;
                }
				// A slot outside 0 to 23 pushes nothing at all, so the stack is one item shorter
				// than on success.
				case STATEMENT.GETSHIPNAMEFROMSLOT: {	// "GSNS"
					int slot = GetIntFromStack();
					if(slot >= 0 && slot <= 23) {
						string name = GameSpace.instance.buildPanel.GetShipNameFromSlot(slot);
						if(name != null) {
							stack.Push(new Data(name));
						} else {
							stack.Push(new Data(string.Empty));	// empty is never null
						}
					}
				    break;
                }
				case STATEMENT.GETSHIPSLOTCOUNT: {		// "GSSR"
					int type = GetIntFromStack();
					stack.Push(new Data(GameSpace.instance.buildPanel.GetBuildSlotCount((type != 0))));
				    break;
                }
				// GetShipData also reports grid types, stock size and hull size, but only the ship
				// data is used here. An unknown name adds nothing.
				case STATEMENT.ADDSTOCKSHIPTOINVENTORY: {	// "ADSS"
					string name = GetStringFromStack();
					int[,] initGridTypesFactory;
					int stockSize, hullSize;
					BuildShipData shipData = ShipBrowserPanel.GetShipData(name, out initGridTypesFactory, out stockSize, out hullSize);
					if(shipData != null) {
						GameSpace.instance.buildPanel.AddBuildButton(shipData, -1);
					}
				    break;
                }
				// The ship definition arrives as a Base64 string and is decoded to bytes before
				// being parsed, so the string must be valid Base64.
				case STATEMENT.ADDCUSTOMSHIPTOINVENTORY: {	// "ADCS"
					string data = GetStringFromStack();
					byte[] unencrypt = Convert.FromBase64String(data);
					BuildShipData shipData = new BuildShipData(unencrypt);
					if(shipData != null) {
						GameSpace.instance.buildPanel.AddBuildButton(shipData, -1);
					}
				    break;
                }
				// Pops the message, then the event type. The type is clamped to 0 to 3 before the
				// cast, so -2 becomes 0 and 7 becomes 3. The id of the new event is pushed.
				case STATEMENT.ADDGAMEEVENT: {	// "ADGE"
					string msg = GetStringFromStack();
					int type = GetIntFromStack();
					if(type < 0) {
						type = 0;
					} else if(type > 3) {
						type = 3;
					}
					int retID = GameEventManager.instance.AddEvent((GameEventManager.EVENT_TYPE)type, msg);
					stack.Push(new Data(retID));
				    break;
                }
				// Pops destroy flag, y, x, message and type. The cell is converted to its centre
				// pixel, as in CRUN, and the type is clamped as in ADGE.
				case STATEMENT.ADDGAMEEVENTATCELL: {	// "ADGC"
					int destroyFlag = GetIntFromStack();
					int posY = GetIntFromStack();			// these are in cells
					int posX = GetIntFromStack();
					string msg = GetStringFromStack();
					int type = GetIntFromStack();
					if(type < 0) {
						type = 0;
					} else if(type > 3) {
						type = 3;
					}
					int retID = GameEventManager.instance.AddEventAtPixel((GameEventManager.EVENT_TYPE)type, msg, new Vector2(((float)posX) * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, ((float)posY) * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), destroyFlag);
					stack.Push(new Data(retID));
				    break;
                }
				// Same as ADGC, but the position is taken as pixels and used as given.
				case STATEMENT.ADDGAMEEVENTATPIXEL: {	// "ADGP"
					int destroyFlag = GetIntFromStack();
					float posY = GetFloatFromStack();		// these are pixels
					float posX = GetFloatFromStack();
					string msg = GetStringFromStack();
					int type = GetIntFromStack();
					if(type < 0) {
						type = 0;
					} else if(type > 3) {
						type = 3;
					}
					int retID = GameEventManager.instance.AddEventAtPixel((GameEventManager.EVENT_TYPE)type, msg, new Vector2(posX, posY), destroyFlag);
					stack.Push(new Data(retID));
				    break;
                }
				// The SGEF, SGEM and SGET setters pass the id and value straight to
				// GameEventManager without range checks.
				case STATEMENT.SETGAMEEVENTFADETIME: {	// "SGEF"
					int fadeTime = GetIntFromStack();
					int gameEventId = GetIntFromStack();
					GameEventManager.instance.SetGameEventFadeTime(gameEventId, fadeTime);
				    break;
                }
				case STATEMENT.SETGAMEEVENTMESSAGE: {	// "SGEM"
					string msg = GetStringFromStack();
					int gameEventId = GetIntFromStack();
					GameEventManager.instance.SetGameEventMessage(gameEventId, msg);
				    break;
                }
				case STATEMENT.SETGAMEEVENTTYPE: {	// "SGET"
					int type = GetIntFromStack();
					int gameEventId = GetIntFromStack();
					GameEventManager.instance.SetGameEventType(gameEventId, type);
				    break;
                }
				case STATEMENT.GETLANDCOUNT: {	// "GTLC"
					stack.Push(new Data(Land.instance.landTotal));
				    break;
                }
				case STATEMENT.GETENEMYMIRECOUNT: {	// "GTRC"
					stack.Push(new Data(Land.instance.redCoverTotal));
				    break;
                }
				case STATEMENT.GETMIRECOUNT: {	// "GTBC"
					stack.Push(new Data(Land.instance.blueCoverTotal));
				    break;
                }
				case STATEMENT.GETENERGYSOURCECOUNT: {	// "GESC"
					stack.Push(new Data(GameSpace.instance.energySources.Count));
				    break;
                }
				case STATEMENT.GETENERGYSOURCES: {	// "GES*"
					List<Data> rets = new List<Data>();
					foreach(EnergySource es in GameSpace.instance.energySources) {
						rets.Add(new Data(es.UID));
					}
					stack.Push(new Data(rets));
				    break;
                }
				// Picks an index with Rand() % count and walks the collection to that position,
				// since energySources is enumerated rather than indexed. An empty collection
				// pushes -1.
				case STATEMENT.GETRANDOMENERGYSOURCE: {	// "GERE"
					int count = GameSpace.instance.energySources.Count;
					if(count <= 0) {
						stack.Push(new Data(-1));	// none there.
					} else {
						int id = GameSpace.instance.Rand() % count;
						int cnt = 0;
						foreach(EnergySource es in GameSpace.instance.energySources) {
							if(cnt == id) {
								stack.Push(new Data(es.UID));	// got a random one.
								break;
							}
							++cnt;
						}
					}
				    break;
                }
				// Clamps only the value it reports into 0 to MAX_ENERGY; the stored energy is not
				// changed.
				case STATEMENT.GETGLOBALSTOREDENERGY: {	// "GGTE"
					float energy = GameSpace.instance.energy;
					if(energy < 0) {
						energy = 0;	// just in case...
					} else if(energy > GameSpace.instance.MAX_ENERGY) {
						energy = GameSpace.instance.MAX_ENERGY;	// just in case...
					}
					stack.Push(new Data(energy));
				    break;
                }
				// The new value is clamped into 0 to MAX_ENERGY before being stored.
				case STATEMENT.SETGLOBALSTOREDENERGY: {	// "GSSE"
					float energy = GetFloatFromStack();
					if(energy > GameSpace.instance.MAX_ENERGY) {
						energy = GameSpace.instance.MAX_ENERGY;
					} else if(energy < 0) {
						energy = 0;
					}
					GameSpace.instance.energy = energy;
				    break;
                }
				// An index outside techAvailable reads as 0, unavailable.
				case STATEMENT.GETTECHAVAILABILITY: {	// "GTAA"
					int tech = GetIntFromStack();
					if(tech < 0 || tech >= GameSpace.instance.techAvailable.Length) {
						stack.Push(new Data(0));
					} else {
						stack.Push(new Data((GameSpace.instance.techAvailable[tech]) ? 1 : 0));
					}
				    break;
                }
				// Pops the availability flag and then the tech index. An out-of-range index is
				// ignored, and any nonzero flag means available.
				case STATEMENT.SETTECHAVAILABILITY: {	// "STAA"
					int avail = GetIntFromStack();
					int tech = GetIntFromStack();
					if(tech < 0 || tech >= GameSpace.instance.techAvailable.Length) {
						// do nothing
					} else {
						GameSpace.instance.techAvailable[tech] = (avail != 0);
					}
				    break;
                }
				case STATEMENT.GETALLOWSHIPAMP: {	// "GASA"
					stack.Push(new Data(GameSpace.instance.allowShipAmp ? 1 : 0));
				    break;
                }
				case STATEMENT.SETALLOWSHIPAMP: {	// "SASA"
					int allow = GetIntFromStack();
					GameSpace.instance.allowShipAmp = (allow != 0);
				    break;
                }
				// The rate is stored as given, without clamping.
				case STATEMENT.SETHULLBUILDRATEMOD: {	// "SHBM"
					float rate = GetFloatFromStack();
					GameSpace.instance.hullRateMod = rate;
				    break;
                }
				case STATEMENT.GETAMPGEMCOUNT: {		// "GGEM"
					stack.Push(new Data(GameSpace.instance.ampGems));
				    break;
                }
				// A negative gem count is treated as 0.
				case STATEMENT.SETAMPGEMCOUNT: {		// "SGEM"
					int count = GetIntFromStack();
					if(count < 0) { count = 0;}
					GameSpace.instance.ampGems = count;
				    break;
                }
				case STATEMENT.GETMAXBLUEEMERGENT: {	// "GMSE"
					stack.Push(new Data(GameSpace.instance.maxBlueEmergents));
				    break;
                }
				case STATEMENT.GETMAXREDEMERGENT: {	// "GMEE"
					stack.Push(new Data(GameSpace.instance.maxRedEmergents));
				    break;
                }
				// The emergent counts and rates below are also clamped to 0 from below, with no
				// upper limit.
				case STATEMENT.SETMAXBLUEEMERGENT: {	// "SMSE"
					int count = GetIntFromStack();
					if(count < 0) { count = 0;}
					GameSpace.instance.maxBlueEmergents = count;
				    break;
                }
				case STATEMENT.SETMAXREDEMERGENT: {	// "SMEE"
					int count = GetIntFromStack();
					if(count < 0) { count = 0;}
					GameSpace.instance.maxRedEmergents = count;
				    break;
                }
				case STATEMENT.GETBLUEEMERGENTRATE: {	// "GSER"
					stack.Push(new Data(GameSpace.instance.blueEmergentRate));
				    break;
                }
				case STATEMENT.GETREDEMERGENTRATE: {	// "GEER"
					stack.Push(new Data(GameSpace.instance.redEmergentRate));
				    break;
                }
				case STATEMENT.SETBLUEEMERGENTRATE: {	// "SSER"
					float rate = GetFloatFromStack();
					if(rate < 0.0f) { rate = 0.0f;}
					GameSpace.instance.blueEmergentRate = rate;
				    break;
                }
				case STATEMENT.SETREDEMERGENTRATE: {	// "SEER"
					float rate = GetFloatFromStack();
					if(rate < 0.0f) { rate = 0.0f;}
					GameSpace.instance.redEmergentRate = rate;
				    break;
                }
				// Only Pickup units accept a pickup type; for other ids the values are consumed
				// and dropped.
				case STATEMENT.SETPICKUPTYPE: {	// "SPIT"
					string type = GetStringFromStack();
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null && um is Pickup) {
						(um as Pickup).pickupType = type;
					}
				    break;
                }
				// Pops the weapon flag, armour flag, enemy flag, model name and unit id. A nonzero
				// weapon flag sets weaponCount to 2, and 0 sets it to 0.
				case STATEMENT.SETDOPPELTYPE: {		// "SDOT"
					int weapons = GetIntFromStack();
					int armor = GetIntFromStack();
					int enemy = GetIntFromStack();
					string doppelType = GetStringFromStack();
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null && um is Doppel) {
						(um as Doppel).enemy = (enemy != 0);
						(um as Doppel).createArmor = (armor != 0);
						(um as Doppel).weaponCount = (weapons != 0) ? 2 : 0;
						(um as Doppel).selectedModel = doppelType;
					}
				    break;
                }
				// Same flags as SDOT, but the model is given as Base64-encoded custom data.
				case STATEMENT.SETCUSTOMDOPPELTYPE: {		// "SDCT"
					int weapons = GetIntFromStack();
					int armor = GetIntFromStack();
					int enemy = GetIntFromStack();
					string doppelType = GetStringFromStack();
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null && um is Doppel) {
						(um as Doppel).enemy = (enemy != 0);
						(um as Doppel).createArmor = (armor != 0);
						(um as Doppel).weaponCount = (weapons != 0) ? 2 : 0;
						byte[] unencrypt = Convert.FromBase64String(doppelType);
						(um as Doppel).SetCustomData(unencrypt);
					}
				    break;
                }
				// The name is upper-cased before parsing, so "guard" and "GUARD" match the same
				// BEHAVIOR member. An unknown name throws inside the try, and the catch leaves
				// behaviorMode unchanged.
				case STATEMENT.SETDOPPELBEHAVIOR: {		// "SETB"
					string behavior = GetStringFromStack(); //will ToUpper. 
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null && um is Doppel) {
						try {
							(um as Doppel).shipBehaviors.behaviorMode = (ShipBehaviors.BEHAVIOR)Enum.Parse(typeof(ShipBehaviors.BEHAVIOR), behavior.ToUpper());
						} catch(Exception) {}
					}
				    break;
                }
				case STATEMENT.SETDOPPELHOMECELL: {		// "SDHC"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null && um is Doppel) {
						try {
							(um as Doppel).homeCell = new Vector2(posX, posY);
						} catch(Exception) {}
					}
				    break;
                }
				// Pops the toggle, type, speed, angle, y and x. The angle is in radians and sets
				// the initial velocity, so speed 2 at PI/2 gives (0, 2). Type 1 makes a triangle
				// particle, 2 a square particle, and any other value a free particle, each with
				// its GameSpace default health. The script's unit becomes the owner only when it
				// is a CommonUnit. Pushes the new UID, or -1.
				case STATEMENT.CREATEPARTICLE: {	// "CRPT"
					int toggle = GetIntFromStack();
					int type = GetIntFromStack();
					float speed = GetFloatFromStack();
					float ang = GetFloatFromStack();
					float py = GetFloatFromStack();
					float px = GetFloatFromStack();
					float radang = ang;
					Vector3 dir = new Vector3(speed*Mathf.Cos(radang), speed*Mathf.Sin(radang), 0.0f);
					Particle.ParticleType partType;
					float health;
					if(type == 1) {	// Type 1 is Triangle particle
						partType = Particle.ParticleType.TRIANGLE;
						health = GameSpace.instance.particle1Health;
					} else if(type == 2) {	// Type 2 is Square particle
						partType = Particle.ParticleType.SQUARE;
						health = GameSpace.instance.particle2Health;
					} else {	// Type 0 is Free particle
						partType = Particle.ParticleType.FREE;
						health = GameSpace.instance.particle0Health;
					}
					UnitManager parU = null;
					if(baseUnit is CommonUnit) {
						parU = baseUnit as UnitManager;
					}
					Particle myParticle = Particles.instance.CreateParticle(px, py, dir, partType, toggle != 0, parU, false);
					if(myParticle != null) {
						myParticle.health = health;
						stack.Push(new Data(myParticle.UID));
					} else {
						stack.Push(new Data(-1));	// something failed.
					}
				    break;
                }
				// Pushes 1 for any live id of any particle kind, virtual ones included.
				case STATEMENT.PARTICLEEXISTS: {	// "PTEX"
					int particleID = GetIntFromStack();
					ParticleBase toTest = Particles.GetParticleByUID(particleID);
					if(toTest == null) {	// Does not exist.
						stack.Push(new Data(0));
					} else {	// Does exist.
						stack.Push(new Data(1));
					}
				    break;
                }
				// A missing unit reports 0 created particles.
				case STATEMENT.GETOWNEDPARTICLECOUNT: {	// "GOPC"
					int unitID = GetIntFromStack();
					UnitManager um = UnitManager.GetUnitByUID(unitID);
					if(um != null) {
						stack.Push(new Data(um.particleCreationCount));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// Pops distance, toggle, second particle id and first particle id. Both particles
				// must exist; otherwise -1 is pushed.
				case STATEMENT.CREATEBOND: {	// "CRBD"
					float dist = GetFloatFromStack();
					int bondToggle = GetIntFromStack();
					int particle2UID = GetIntFromStack();
					int particle1UID = GetIntFromStack();
					ParticleBase particle1 = Particles.GetParticleByUID(particle1UID);
					ParticleBase particle2 = Particles.GetParticleByUID(particle2UID);
					if(particle1 != null && particle2 != null) {
						Bond newBond = GameSpace.instance.bonds.CreateBond(particle1 as Particle, particle2 as Particle, bondToggle != 0, dist);
						stack.Push(new Data(newBond.UID));
					} else {
						stack.Push(new Data(-1));
					}
				    break;
                }
				case STATEMENT.BONDEXISTS: {	// "BDEX"
					int bondID = GetIntFromStack();
					Bond toTest = Bond.GetBondByUID(bondID);
					if(toTest == null) {	// Does not exist.
						stack.Push(new Data(0));
					} else {	// Does exist.
						stack.Push(new Data(1));
					}
				    break;
                }
				// Pops the sibling, bound and free toggles, then y and x, and pushes the list the
				// helper builds. GESR and GRPR take the same operands; GRPR pushes only a count.
				case STATEMENT.GETPARTICLESINRANGE: {	// "GETR"
					int toggleSibs = GetIntFromStack();
					int toggleBound = GetIntFromStack();
					int toggleFree = GetIntFromStack();
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					List<Data> particleHandles = GetParticlesInRange(posX, posY, toggleFree, toggleBound, toggleSibs);	// calls update.
					stack.Push(new Data(particleHandles));
				    break;
                }
				case STATEMENT.GETPARTICLESINRADIUS: {	// "GESR"
					int toggleSibs = GetIntFromStack();
					int toggleBound = GetIntFromStack();
					int toggleFree = GetIntFromStack();
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					List<Data> particleHandles = GetParticlesInRadius(posX, posY, toggleFree, toggleBound, toggleSibs);	// calls update.
					stack.Push(new Data(particleHandles));
				    break;
                }
				case STATEMENT.GETPARTICLECOUNTINRADIUS: {	// "GRPR"
					int toggleSibs = GetIntFromStack();
					int toggleBound = GetIntFromStack();
					int toggleFree = GetIntFromStack();
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					int particleCount = GetParticleCountInRadius(posX, posY, toggleFree, toggleBound, toggleSibs);	// calls update.
					stack.Push(new Data(particleCount));
				    break;
                }
				// Pushes x then y; a missing particle pushes -1 and -1, which is also a possible
				// real position.
				case STATEMENT.GETPARTICLEPOSITION: {	// "GPTP"
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null) {
						stack.Push(new Data(particleUnknown.position.x));
						stack.Push(new Data(particleUnknown.position.y));
					} else {
						stack.Push(new Data(-1));
						stack.Push(new Data(-1));
					}
				    break;
                }
				// Pops y and x and moves the particle there, keeping its z.
				case STATEMENT.SETPARTICLEPOSITION: {	// "SPTP"
					float speedY = GetFloatFromStack();
					float speedX = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null) {
						particleUnknown.position = new Vector3(speedX, speedY, particleUnknown.position.z);
					}
				    break;
                }
				// Pops two flags, then y and x of a vector, then the particle id. Each flag is
				// passed on as a boolean, nonzero meaning true.
				case STATEMENT.TELEPORTPARTICLE: {	// "TSPT"
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					float speedY = GetFloatFromStack();
					float speedX = GetFloatFromStack();
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						particle.TeleportParticle(new Vector3(speedX, speedY, 0.0f), (posX != 0), (posY != 0));
					} else {
						Debug.Log("Teleporting non particle: " + particleID);
					}
				    break;
                }
				// Pops attraction force, distance, angle and the particle id, and hands them to
				// FindTargetObject.
				case STATEMENT.FINDPARTICLETARGET: {	// "FPTT"
					float attractF = GetFloatFromStack();
					float dist = GetFloatFromStack();
					float angle = GetFloatFromStack();
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						particle.FindTargetObject(angle, dist, attractF);
					}
				    break;
                }
				case STATEMENT.GETPARTICLEMAXSPEED: {	// "GPMS"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.MAX_DELTA));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLEMAXSPEED: {	// "SPMS"
					float maxSpeed = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).MAX_DELTA = maxSpeed;
					}
				    break;
                }
				case STATEMENT.GETPARTICLEMAXAGE: {	// "GPXA"
					int particleID = GetIntFromStack();
					Particle particle;
					try {
						particle = (Particle)Particles.GetParticleByUID(particleID);
						if(particle != null) {
							stack.Push(new Data(particle.maxAge));
						} else {
							stack.Push(new Data(0));
						}
					} catch(Exception) {
						ParticleBase particleBase = Particles.GetParticleByUID(particleID);
					}
				    break;
                }
				case STATEMENT.SETPARTICLEMAXAGE: {	// "SPXA"
					int newAge = GetIntFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).maxAge = newAge;
					}
				    break;
                }
				case STATEMENT.GETPARTICLEMAXDISTANCE: {	// "GPXD"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.terminationDistance));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// Health is read through ParticleBase, so virtual particles report theirs too; a
				// missing id reads as 0.
				case STATEMENT.GETPARTICLEHEALTH: {	// "PTHP"
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.health));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLEMAXDISTANCE: {	// "SPXD"
					float newDist = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).terminationDistance = newDist;
					}
				    break;
                }
				case STATEMENT.SETPARTICLEHEALTH: {	// "SPTH"
					float newHealth = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).health = newHealth;
					}
				    break;
                }
				case STATEMENT.GETPARTICLEMASS: {	// "PTSM"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.mass));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLEMASS: {	// "SPSM"
					float newMass = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).mass = newMass;
					}
				    break;
                }
				case STATEMENT.GETPARTICLEDRAG: {	// "GPDG"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.dragAmt));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLEDRAG: {	// "SPDG"
					float newDrag = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).dragAmt = newDrag;
					}
				    break;
                }
				// Builds a one-time force from an angle in radians and a magnitude: angle 0 with
				// force 3 gives (3, 0).
				case STATEMENT.SETPARTICLEIMMEDIATEFORCE: {	// "SPIF"
					float force = GetFloatFromStack();
					float ang = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).oneTimeForce = new Vector3(Mathf.Cos(ang)*force, Mathf.Sin(ang)*force, 0.0f);
					}
				    break;
                }
				// A missing particle reports 0, the same value used for "no target".
				case STATEMENT.GETPARTICLETARGET: {	// "GPTX"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.GetTargetObjectUID()));
					} else {
						stack.Push(new Data(0));	// nullptr
					}
				    break;
                }
				// Setting a target also raises shouldHaveTarget, so the particle keeps seeking it.
				case STATEMENT.SETPARTICLETARGET: {	// "SPTX"
					int target = GetIntFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).SetTargetObjectByUID(target);
						(particle as Particle).shouldHaveTarget = true;
					}
				    break;
                }
				case STATEMENT.GETPARTICLETARGETATTRACTIONINTERVAL: {	// "GPTI"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.targetObjectPullInterval));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLETARGETATTRACTIONINTERVAL: {	// "SPXI"
					int interval = GetIntFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).targetObjectPullInterval = interval;
					}
				    break;
                }
				case STATEMENT.GETPARTICLETARGETATTRACTIONFORCE: {	// "GPXF"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.targetObjectAttractionForce));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLETARGETATTRACTIONFORCE: {	// "SPXF"
					float force = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).targetObjectAttractionForce = force;
					}
				    break;
                }
				// The stored field is the inverse of what scripts see: 1 means the particle does
				// interact with its own kind.
				case STATEMENT.GETPARTICLESAMEINTERACTION: {	// "GPSI"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.homoInteractionIgnore ? 0 : 1));	// Must get reversed.
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// Motion is the difference between the current and the last position. Y is pushed
				// first, so x is on top. A missing particle pushes nothing.
				case STATEMENT.GETPARTICLEMOTION: {	// "GPMV"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						Vector3 motion = particle.position - particle.lastPosition;
						stack.Push(new Data(motion.y));
						stack.Push(new Data(motion.x));
					}	// else don't push anything, script fails.
				    break;
                }
				case STATEMENT.GETPARTICLEHASTELEPORTED: {	// "GPTE"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.teleported ? 1 : 0));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// Velocity is expressed by moving lastPosition behind the particle. With the
				// particle at (10,5) and motion (1,0), lastPosition becomes (9,5), and GPMV then
				// reads (1,0) back.
				case STATEMENT.SETPARTICLEMOTION: {	// "SPMV"
					float motionY = GetFloatFromStack();
					float motionX = GetFloatFromStack();
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						Vector3 motion = new Vector3(motionX, motionY);
						particle.lastPosition = particle.position - motion;	// Must subtract to put lastPosition BEHIND particle, otherwise it will be ahead and overridden by Back/Forth method.
					}
				    break;
                }
				// 0 stores true in homoInteractionIgnore, which switches same-kind interaction
				// off, mirroring GPSI.
				case STATEMENT.SETPARTICLESAMEINTERACTION: {	// "SPIE"
					int onOff = GetIntFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).homoInteractionIgnore = (onOff == 0);	// Must reverse logic.
					}
				    break;
                }
				case STATEMENT.GETPARTICLEDESTROYATEDGE: {	// "GPDC"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.destroyAtEdge ? 1 : 0));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.SETPARTICLEDESTROYATEDGE: {	// "SPDC"
					int onOff = GetIntFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).destroyAtEdge = (onOff != 0);
					}
				    break;
                }
				// Pushes the ten oscillation settings in a fixed order: force type, force min,
				// force max, force time, force phase, direction type, direction min angle,
				// direction max angle, direction time and direction phase. A missing particle
				// pushes ten zeros, so the stack depth is the same either way.
				case STATEMENT.GETPARTICLEFORCEPARAMS: {	// "GPFS"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data((int)particle.oscillationType));
						stack.Push(new Data(particle.oscillationForceMin));
						stack.Push(new Data(particle.oscillationForceMax));
						stack.Push(new Data(particle.oscillationTime));
						stack.Push(new Data(particle.oscillationPhase));
						stack.Push(new Data((int)particle.oscillationDirectionType));
						stack.Push(new Data(particle.oscillationDirectionMinAngle));
						stack.Push(new Data(particle.oscillationDirectionMaxAngle));
						stack.Push(new Data(particle.oscillationDirectionTime));
						stack.Push(new Data(particle.oscillationDirectionPhase));
					} else {
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
					}
				    break;
                }
				// Pops the same ten values in reverse order, with the particle id beneath them.
				// Pushing an id followed by the ten values GPFS produced restores those settings.
				// A type outside 0 to 6 becomes NONE.
				case STATEMENT.SETPARTICLEFORCEPARAMS: {	// "SPFS"
					float oscillationDirectionPhase = GetFloatFromStack();
					int oscillationDirectionTime = GetIntFromStack();
					float oscillationDirectionMaxAngle = GetFloatFromStack();
					float oscillationDirectionMinAngle = GetFloatFromStack();
					int oscillationDirectionType = GetIntFromStack();
					float oscillationForcePhase = GetFloatFromStack();
					int oscillationForceTime = GetIntFromStack();
					float oscillationForceMax = GetFloatFromStack();
					float oscillationForceMin = GetFloatFromStack();
					int oscillationForceType = GetIntFromStack();
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						if(oscillationForceType >= 0 && oscillationForceType <= 6) {
							particle.oscillationType = (SignalGenerator.SignalType)oscillationForceType;
						} else {
							particle.oscillationType = SignalGenerator.SignalType.NONE;
						}
						particle.oscillationForceMin = oscillationForceMin;
						particle.oscillationForceMax = oscillationForceMax;
						particle.oscillationTime = oscillationForceTime;
						particle.oscillationPhase = oscillationForcePhase;
						if(oscillationDirectionType >= 0 && oscillationDirectionType <= 6) {
							particle.oscillationDirectionType = (SignalGenerator.SignalType)oscillationDirectionType;
						} else {
							particle.oscillationDirectionType = SignalGenerator.SignalType.NONE;
						}
						particle.oscillationDirectionMinAngle = oscillationDirectionMinAngle;
						particle.oscillationDirectionMaxAngle = oscillationDirectionMaxAngle;
						particle.oscillationDirectionTime = oscillationDirectionTime;
						particle.oscillationDirectionPhase = oscillationDirectionPhase;
					}
				    break;
                }
				case STATEMENT.SETPARTICLEFORCESPEEDLIMIT: {	// "SPFM"
					float force = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).oscillationSpeedLimit = force;
					}
				    break;
                }
				case STATEMENT.SETPARTICLEINTERACTDELAY: {	// "SPID"
					int interval = GetIntFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					if(particle != null) {
						(particle as Particle).interactWithSiblingsDelay = interval;
					}
				    break;
                }
				// A missing particle pushes nothing.
				case STATEMENT.GETPARTICLEINTERACTDELAY: {	// "GPID"
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						stack.Push(new Data(particle.interactWithSiblingsDelay));
					}	// else don't push anything, script failed.
				    break;
                }
				// Makes the first particle's oscillation direction relative to the second; both
				// ids must resolve.
				case STATEMENT.SETPARTICLEFORCEDIRECTIONRELATIVEPARTICLE: {	// "SPFR"
					int particleUID2 = GetIntFromStack();
					int particleUID1 = GetIntFromStack();
					Particle particle1 = (Particle)Particles.GetParticleByUID(particleUID1);
					Particle particle2 = (Particle)Particles.GetParticleByUID(particleUID2);
					if(particle1 != null && particle2 != null) {
						particle1.oscillationDirectionAngleRelativeParticle = particle2;
					}	// else don't do anything, script failed.
				    break;
                }
				case STATEMENT.SETPARTICLERETURNWHENRECALLED: {	// "SPRR"
					int toggle = GetIntFromStack();
					int particleID = GetIntFromStack();
					Particle particle = (Particle)Particles.GetParticleByUID(particleID);
					if(particle != null) {
						particle.returnWhenOwnerRecalls = (toggle != 0);
					}
				    break;
                }
				case STATEMENT.SETUNITRECALLCHILDPARTICLES: {	// "SURC"
					int toggle = GetIntFromStack();
					int unitID = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitID);
					if(unit != null) {
						unit.recallChildParticles = (toggle != 0);
					}
				    break;
                }
				// Pushes type, min distance, max distance, time and phase. The distances and the
				// phase are truncated to ints, so a stored 2.7 reads back as 2. A missing bond
				// pushes five zeros.
				case STATEMENT.GETBONDMOVEMENTPARAMS: {	// "GBMP"
					int bondID = GetIntFromStack();
					Bond linkToTest = Bond.GetBondByUID(bondID);
					if(linkToTest != null) {
						stack.Push(new Data((int)linkToTest.movementType));
						stack.Push(new Data((int)linkToTest.movementBondMinDistance));
						stack.Push(new Data((int)linkToTest.movementBondMaxDistance));
						stack.Push(new Data(linkToTest.movementTime));
						stack.Push(new Data((int)linkToTest.movementPhase));
					} else {
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
						stack.Push(new Data(0));
					}
				    break;
                }
				// Pops phase, time, max distance, min distance, type and the bond id. A type
				// outside 0 to 6 becomes NONE.
				case STATEMENT.SETBONDMOVEMENTPARAMS: {		// "SBMP"
					float movementPhase = GetFloatFromStack();
					int movementTime = GetIntFromStack();
					float movementBondMaxDistance = GetFloatFromStack();
					float movementBondMinDistance = GetFloatFromStack();
					int movementType = GetIntFromStack();
					int bondID = GetIntFromStack();
					
					Bond linkToTest = Bond.GetBondByUID(bondID);
					if(linkToTest != null) {
						if(movementType >= 0 && movementType <= 6) {
							linkToTest.movementType = (SignalGenerator.SignalType)movementType;
						} else {
							linkToTest.movementType = SignalGenerator.SignalType.NONE;
						}
						linkToTest.movementBondMinDistance = movementBondMinDistance;
						linkToTest.movementBondMaxDistance = movementBondMaxDistance;
						linkToTest.movementTime = movementTime;
						linkToTest.movementPhase = movementPhase;
					}
				    break;
                }
				// A missing bond pushes nothing.
				case STATEMENT.GETBONDLENGTH: {		// "GBDL"
					int bondID = GetIntFromStack();
					Bond linkToTest = Bond.GetBondByUID(bondID);
					if(linkToTest != null) {
						stack.Push(new Data(linkToTest.BOND_DISTANCE));
					}
				    break;
                }
				case STATEMENT.SETBONDLENGTH: {	// "SBDL"
					float distance = GetFloatFromStack();
					int bondID = GetIntFromStack();
					Bond linkToTest = Bond.GetBondByUID(bondID);
					if(linkToTest != null) {
						linkToTest.BOND_DISTANCE = distance;
					}
				    break;
                }
				// Pushes the UID of every particle connected to this one, then the number of them
				// on top. A missing id or a virtual particle pushes a single 0.
				case STATEMENT.GETALLCONNECTEDPARTICLES: {	// "GACP"
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null && particleUnknown is Particle) {
						HashSet<Particle> conParticles = (particleUnknown as Particle).GetAllConnected(null);
						foreach(Particle con in conParticles) {
							stack.Push(new Data(con.UID));
						}
						stack.Push(new Data(conParticles.Count));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.GETALLCONNECTEDPARTICLECOUNT: {	// "GACC"
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null && particleUnknown is Particle) {
						HashSet<Particle> conParticles = (particleUnknown as Particle).GetAllConnected(null);
						stack.Push(new Data(conParticles.Count));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// Passing a set to GetAllConnected collects the bonds. Their UIDs are pushed with
				// the count on top, as in GACP.
				case STATEMENT.GETALLCONNECTEDBONDS: {	// "GAEB"
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null && particleUnknown is Particle) {
						HashSet<Bond> conBonds = new HashSet<Bond>();
						(particleUnknown as Particle).GetAllConnected(conBonds);
						foreach(Bond con in conBonds) {
							stack.Push(new Data(con.UID));
						}
						stack.Push(new Data(conBonds.Count));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				case STATEMENT.GETALLCONNECTEDBONDCOUNT: {	// "GABC"
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null && particleUnknown is Particle) {
						HashSet<Bond> conBonds = new HashSet<Bond>();
						(particleUnknown as Particle).GetAllConnected(conBonds);
						stack.Push(new Data(conBonds.Count));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// Pops eight values: unit, particle, building, ship and self flags, the search
				// distance, then y and x in cells. The cell position is converted to world
				// coordinates, and each flag counts as true when nonzero. Pushes the nearest
				// match's UID, or -1.
				case STATEMENT.GETNEARESTTARGET: {	// "GETT"
					int findUnitsToo = GetIntFromStack();
					int findParticlesToo = GetIntFromStack();
					int findBuildingsToo = GetIntFromStack();
					int findShipsToo = GetIntFromStack();
					int findSelfToo = GetIntFromStack();
					int distance = GetIntFromStack();
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					ParticleBase target = Ship.FindNearestEnemy(new Vector3(GetWorldCoord(posX), GetWorldCoord(posY)), distance, (findSelfToo != 0), (findShipsToo != 0), false, (findBuildingsToo != 0), (findParticlesToo != 0), (findUnitsToo != 0));
					if(target != null) {
						stack.Push(new Data(target.UID));
					} else {
						stack.Push(new Data(-1));
					}
				    break;
                }
				// Damage goes through a different route for each kind. Regular particles and free
				// virtual particles take Damage. Virtual particles attached to a command module
				// take HitByWeapon. Any other virtual particle loses armour first: with armour 3
				// and damage 5, armour drops to -2 and health is untouched, and the next hit goes
				// to Damage.
				case STATEMENT.DAMAGEPARTICLE: {	// "DMPT"
					float damage = GetFloatFromStack();
					int particleID = GetIntFromStack();
					ParticleBase particleUnknown = Particles.GetParticleByUID(particleID);
					if(particleUnknown != null) {
						if(particleUnknown is Particle) {
							(particleUnknown as Particle).Damage(damage);
						} else if(particleUnknown is VirtualParticle) {
							if((particleUnknown as VirtualParticle).particleType == Particle.ParticleType.FREE) {
								(particleUnknown as VirtualParticle).Damage(damage);
							} else if(particleUnknown is VirtualParticle && (particleUnknown as VirtualParticle).commandModule != null) {
								(particleUnknown as VirtualParticle).HitByWeapon(damage);
							} else {
								if((particleUnknown as VirtualParticle).armorValue > 0.0f) {
									(particleUnknown as VirtualParticle).armorValue -= damage;
								} else {
									(particleUnknown as VirtualParticle).Damage(damage);
								}
							}
						}
						// else simply do nothing.
					}
				    break;
                }
				// A virtual particle without a command module counts as emergent; ISHL tests the
				// opposite case, and ISPA tests for a regular particle.
				case STATEMENT.ISEMERGENT: {	// "ISEM"
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					stack.Push(new Data((particle != null && particle is VirtualParticle && (particle as VirtualParticle).commandModule == null) ? 1 : 0));	// stack gets 1 if emergent.
				    break;
                }
				case STATEMENT.ISHULL: {		// "ISHL"
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					stack.Push(new Data((particle != null && particle is VirtualParticle && (particle as VirtualParticle).commandModule != null) ? 1 : 0));	// stack gets 1 if hull section of ship.
				    break;
                }
				case STATEMENT.ISPARTICLE: {	// "ISPA"
					int particleID = GetIntFromStack();
					ParticleBase particle = Particles.GetParticleByUID(particleID);
					stack.Push(new Data((particle != null && particle is Particle) ? 1 : 0));	// stack gets 1 if a particle. (regular one, NOT to be confused with virtual particles)
				    break;
                }
				case STATEMENT.CLEARALLFIELDS: {	// "CALF"
					GameSpace.instance.fields.Reset();
				    break;
                }
				// Pops the field vector's y and x and then the cell y and x.
				case STATEMENT.SETFIELDCELL: {		// "SFCL"
					float py = GetFloatFromStack();
					float px = GetFloatFromStack();
					int cy = GetIntFromStack();		// cell coords
					int cx = GetIntFromStack();		// cell coords
					GameSpace.instance.gameControls.CreateField(cx, cy, new Vector3(px, py, 0.0f));
				    break;
                }
				// Pushes 1 when at least one headquarters exists.
				case STATEMENT.ISHQPRESENT: {	//	"ISHQ"
					stack.Push(new Data((GameSpace.instance.headquartersShips.Count == 0) ? 0 : 1));	// stack gets 1 if ANY headquarters..
				    break;
                }
				case STATEMENT.GETHQS: {	//	"GHQS"
					List<Data> hqs = new List<Data>();
					foreach(CommandModule cm in GameSpace.instance.headquartersShips) {
						hqs.Add(new Data(cm.UID));
					}
					stack.Push(new Data(hqs));
				    break;
                }
				case STATEMENT.GETLAND: {	// "GLND"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int val = Land.instance.GetLand(posX, posY);
					stack.Push(new Data(val));
				    break;
                }
				case STATEMENT.SETLAND: {	// "PLND"
					int val = GetIntFromStack();
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					Land.instance.SetLand(posX, posY, val);
				    break;
                }
				// Pops the square flag, radius, value, y and x. The loops cover a (2*size+1)-wide
				// square around the cell. Without the square flag only cells with k*k + j*j <=
				// size*size are set, so size 1 sets 5 cells in a plus shape, while the square flag
				// sets all 9. A negative size sets nothing.
				case STATEMENT.SETLANDBULK: {	// "PLNB"
					int squareToggle = GetIntFromStack();
					int size = GetIntFromStack();
					int val = GetIntFromStack();
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					for(int j = -size; j <= size; ++j) {
						for(int k = -size; k <= size; ++k) {
							int dist = k*k + j*j;
							if(squareToggle != 0 || dist <= size*size) {
								Land.instance.SetLand(posX + k, posY + j, val);	// cell
							}
						}
					}
				    break;
                }
				case STATEMENT.GETMIRE: {	// "GMIR"
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int val = Land.instance.GetCovered(posX, posY);
					stack.Push(new Data(val));
				    break;
                }
				// Reduces the value to its sign before storing, so 5 becomes 1 and -3 becomes -1.
				case STATEMENT.SETMIRE: {	// "PMIR"
					int val = GetIntFromStack();
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					if(val < 0) {
						val = -1;
					} else if(val > 0) {
						val = 1;
					} else {
						val = 0;
					}
					Land.instance.SetCovered(posX, posY, val, true);
				    break;
                }
				// Any nonzero flag mires the cell for the enemy side.
				case STATEMENT.MIRELAND: {	// "MRLD"
					int isenemy = GetIntFromStack();
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					Land.instance.InfectLand(posX, posY, (isenemy != 0), -1);	// infect regardless of current land. (only mires it)
				    break;
                }
				// Any nonzero flag grows the blue struc and 0 grows the red one. A result of 1000
				// or more has 1000 subtracted before being pushed.
				case STATEMENT.GROWSTRUC: {	// "GRST"
					int isbluestruc = GetIntFromStack();
					int posY = GetIntFromStack();		// cell
					int posX = GetIntFromStack();		// cell
					int val;
					if(isbluestruc != 0) {	// isbluestruc is 0 for false/no and nonzero for true/yes.
						val = GameSpace.instance.blueStruc.Grow(posX, posY);
					} else {
						val = GameSpace.instance.redStruc.Grow(posX, posY);
					}
					if(val >= 1000) {
						val -= 1000;	// just in case...
					}
					stack.Push(new Data(val));
				    break;
                }
                case STATEMENT.SETEMITTERPARTICLETYPE: {	// "SPTT"
                    int particletype = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						Particle.ParticleType type = (particletype == 0) ? Particle.ParticleType.SQUARE : (particletype == 1) ? Particle.ParticleType.TRIANGLE : Particle.ParticleType.FREE;
						(unit as GravityWell).particleType = type;
					}
				    break;
                }
                // The emitter setters all pop the value first and then the unit id, so a script
                // pushes id and value. Ids that are not GravityWell units consume both and change
                // nothing.
                case STATEMENT.SETEMITTERPRODUCTIONINTERVAL: {	// "SPPI"
                    int productionInterval = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).productionInterval = productionInterval;
					}
				    break;
                }
                case STATEMENT.SETEMITTERMAXPARTICLES: {	// "SPMX"
                    int maxparticles = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).MAX_PARTICLE_COUNT = maxparticles;
					}
				    break;
                }
                case STATEMENT.SETEMITTERMAXTIME: {	// "SPET"
                    int maxTime = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).terminationTime = maxTime;
					}
				    break;
                }
                case STATEMENT.SETEMITTERMAXDISTANCE: {	// "SPED"
                    int maxDistance = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).terminationDistance = maxDistance;
					}
				    break;
                }
                case STATEMENT.SETEMITTERMAXPARTICLESPEED: {	// "SPES"
                    float maxSpeed = GetFloatFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).maxParticleSpeed = maxSpeed;
					}
				    break;
                }
                case STATEMENT.SETEMITTERPARTICLEHEALTH: {	// "SPEH"
                    float newHealth = GetFloatFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).particleHealth = newHealth;
					}
				    break;
                }
                case STATEMENT.SETEMITTERTARGETPROBABILITY: {	// "SPTP"
                    int newProb = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).targetProbability = newProb;
					}
				    break;
                }
                case STATEMENT.SETEMITTEREMITTERTARGETPROBABILITY: {	// "SPTE"
                    int newProb = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).emitterTargetProbability = newProb;
					}
				    break;
                }
                case STATEMENT.SETEMITTERRECALLRANGE: {	// "SERR"
                    int newRange = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).recallRange = newRange;
					}
				    break;
                }
                // Two enum members share this case, so scripts using either spelling reach the
                // same code.
                case STATEMENT.SETEMITTERDESTROYEATEDGE: case STATEMENT.SETEMITTERDESTROYATEDGE: {	// "SEDE" (both spellings run this command)
                    int destroyAtEdge = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).destroyAtEdge = (destroyAtEdge != 0);
					}
				    break;
                }
                case STATEMENT.SETEMITTERENEMYPATTERN: {	// "SEEP"
                    int pattern = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).enemyPattern = (GravityWell.ENEMYPATTERN)pattern;
					}
				    break;
                }
                case STATEMENT.SETEMITTERBONDDISTANCE: {	// "SEBD"
                    float newBondDist = GetFloatFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).BOND_DISTANCE = newBondDist;
					}
				    break;
                }
                case STATEMENT.SETEMITTERBONDSTIFFNESS: {	// "SEBS"
                    float newStiffness = GetFloatFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).BOND_STIFFNESS = newStiffness;
					}
				    break;
                }
                case STATEMENT.SETEMITTERMINCHAINLENGTH: {	// "SEMN"
                    int newLength = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).minChainLength = newLength;
					}
				    break;
                }
                case STATEMENT.SETEMITTERMAXCHAINLENGTH: {	// "SEMX"
                    int newLength = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).maxChainLength = newLength;
					}
				    break;
                }
                case STATEMENT.SETEMITTERSHAPESIZE: {	// "SESS"
                    float newSize = GetFloatFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						(unit as GravityWell).SHAPE_SIZE = newSize;
					}
				    break;
                }
                // Reports FREE as 0, TRIANGLE as 1, SQUARE as 2 and any other type as 3. A
                // non-emitter id also pushes 0.
                case STATEMENT.GETEMITTERPARTICLETYPE: {	// "GPTT"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						Particle.ParticleType type = (unit as GravityWell).particleType;
						int types = 0;
						if(type == Particle.ParticleType.FREE) {
							types = 0;
						} else if(type == Particle.ParticleType.TRIANGLE) {
							types = 1;
						} else if(type == Particle.ParticleType.SQUARE) {
							types = 2;
						} else {
							types = 3;
						}
						stack.Push(new Data(types));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // The emitter getters push 0 for ids that are not GravityWell units, which cannot
                // be told apart from a real 0 setting.
                case STATEMENT.GETEMITTERPRODUCTIONINTERVAL: {	// "GPPI"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).productionInterval));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERMAXPARTICLES: {	// "GPMX"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).MAX_PARTICLE_COUNT));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERMAXTIME: {	// "GPET"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).terminationTime));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERMAXDISTANCE: {	// "GPED"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).terminationDistance));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERMAXPARTICLESPEED: {	// "GPES"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).maxParticleSpeed));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERPARTICLEHEALTH: {	// "GPEH"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).particleHealth));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERTARGETPROBABILITY: {	// "GEPP"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).targetProbability));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTEREMITTERTARGETPROBABILITY: {	// "GPET"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).emitterTargetProbability));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERRECALLRANGE: {	// "GPER"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).recallRange));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERDESTROYEATEDGE: case STATEMENT.GETEMITTERDESTROYATEDGE: {	// "GEDE"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).destroyAtEdge ? 1 : 0));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERENEMYPATTERN: {	// "GEEP"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((int)(unit as GravityWell).enemyPattern));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERBONDDISTANCE: {	// "GEBD"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).BOND_DISTANCE));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERBONDSTIFFNESS: {	// "GEBS"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).BOND_STIFFNESS));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERMINCHAINLENGTH: {	// "GEMN"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).minChainLength));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERMAXCHAINLENGTH: {	// "GEMX"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).maxChainLength));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETEMITTERSHAPESIZE: {	// "GESS"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is GravityWell) {
						stack.Push(new Data((unit as GravityWell).SHAPE_SIZE));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                // Energy-source setters follow the emitter pattern: the value on top, the unit id
                // under it, and ids that are not EnergySources are ignored.
                case STATEMENT.SETENERGYSOURCERATE: {	// "SERT"
                    float rate = GetFloatFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is EnergySource) {
						(unit as EnergySource).energyRate = rate;
					}
				    break;
                }
                case STATEMENT.SETENERGYSOURCERANGE: {	// "SERG"
                    int range = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is EnergySource) {
						(unit as EnergySource).range = range;
					}
				    break;
                }
                case STATEMENT.SETENERGYSOURCEGROWENEMYENERGYMINE: {	// "SEGE"
                    int growEnemy = GetIntFromStack();
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is EnergySource) {
						(unit as EnergySource).growEnemyEnergyMine = (growEnemy != 0);
					}
				    break;
                }
                // The getters push 0 for ids that are not EnergySources.
                case STATEMENT.GETENERGYSOURCERATE: {	// "GERT"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is EnergySource) {
						stack.Push(new Data((unit as EnergySource).energyRate));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETENERGYSOURCERANGE: {	// "GERG"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is EnergySource) {
						stack.Push(new Data((unit as EnergySource).range));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
                case STATEMENT.GETENERGYSOURCEGROWENEMYENERGYMINE: {	// "GEGE"
                    int uid = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(uid);
					if(unit != null && unit is EnergySource) {
						stack.Push(new Data((unit as EnergySource).growEnemyEnergyMine ? 1 : 0));
					} else {
						stack.Push(new Data(0));
					}
				    break;
                }
				// The UNG shortcuts pop only a unit id and call GetAttribute with a fixed
				// attribute number, the same numbers that C00 to C14 push. This case pushes
				// nothing itself.
				case STATEMENT.GETUNITLATHETARGETS: {			// "UNG0"
					GetAttribute(GetIntFromStack(), 0);	// "lathetargets"
				    break;
                }
				case STATEMENT.GETUNITCREATEENERGYSOURCEWHENDESTROYED: {		// "UNG1"
					GetAttribute(GetIntFromStack(), 1);	// "createenergysourcewhendestroyed"
				    break;
                }
				case STATEMENT.GETUNITISENEMY: {			// "UNG2"
					GetAttribute(GetIntFromStack(), 2);	// "isenemy"
				    break;
                }
				case STATEMENT.GETUNITGROWSTRUC: {			// "UNG3"
					GetAttribute(GetIntFromStack(), 3);	// "shouldgrowstruc"
				    break;
                }
				case STATEMENT.GETUNITCREATEAMPGEMWHENDESTROYED: {			// "UNG4"
					GetAttribute(GetIntFromStack(), 4);	// "createampgemwhendestroyed"
				    break;
                }
				case STATEMENT.GETUNITCREATEFOOTPRINT: {	// "UNG5"
					GetAttribute(GetIntFromStack(), 5);	// "createfootprint"
				    break;
                }
				case STATEMENT.GETUNITMISSIONGOAL: {		// "UNG6"
					GetAttribute(GetIntFromStack(), 6);	// "ismissiongoal"
				    break;
                }
				case STATEMENT.GETUNITTAKEMAPSPACE: {		// "UNG7"
					GetAttribute(GetIntFromStack(), 7);	// "occupiesmapspace"
				    break;
                }
				case STATEMENT.GETUNITISBUILDING: {			// "UNG8"
					GetAttribute(GetIntFromStack(), 8);	// "isbuilding"
				    break;
                }
				case STATEMENT.GETUNITISDESTROYED: {		// "UNG9"
					GetAttribute(GetIntFromStack(), 9);	// "dead"
				    break;
                }
				// Reports the gameSpaceX and gameSpaceY fields, not the pixel coordinates UNGd
				// reports. A missing unit pushes -1 and -1.
				case STATEMENT.GETUNITCOORDS: {				// "UNGa"
					UnitManager unit = UnitManager.GetUnitByUID(GetIntFromStack());
					if(unit == null) {
						stack.Push(new Data(-1));
						stack.Push(new Data(-1));
					} else {
						stack.Push(new Data(unit.gameSpaceX));
						stack.Push(new Data(unit.gameSpaceY));
					}
				    break;
                }
				case STATEMENT.GETUNITCOORDX: {				// "UNGb"
					GetAttribute(GetIntFromStack(), 10);	// "coordX"
				    break;
                }
				case STATEMENT.GETUNITCOORDY: {				// "UNGc"
					GetAttribute(GetIntFromStack(), 11);	// "coordY"
				    break;
                }
				// Pushes the unit's raw coordX and coordY; a missing unit gives -1 and -1.
				case STATEMENT.GETUNITPIXELCOORDS: {		// "UNGd"
					UnitManager unit = UnitManager.GetUnitByUID(GetIntFromStack());
					if(unit == null) {
						stack.Push(new Data(-1));
						stack.Push(new Data(-1));
					} else {
						stack.Push(new Data(unit.coordX));
						stack.Push(new Data(unit.coordY));
					}
				    break;
                }
				case STATEMENT.GETUNITPIXELCOORDX: {		// "UNGe"
					GetAttribute(GetIntFromStack(), 12);	// "pixelX"
				    break;
                }
				case STATEMENT.GETUNITPIXELCOORDY: {		// "UNGf"
					GetAttribute(GetIntFromStack(), 13);	// "pixelY"
				    break;
                }
				case STATEMENT.GETUNITRECEIVESPACKETS: {	// "UNGg"
					GetAttribute(GetIntFromStack(), 14);	// "receivespackets"
				    break;
                }
				case STATEMENT.GETUNITHEALTH: {				// "UNGh"
					GetAttribute(GetIntFromStack(), 15);	// "health"
				    break;
                }
				case STATEMENT.GETUNITMAXHEALTH: {			// "UNGi"
					GetAttribute(GetIntFromStack(), 16);	// "maxhealth"
				    break;
                }
				case STATEMENT.GETUNITENERGY: {				// "UNGj"
					GetAttribute(GetIntFromStack(), 17);	// "energy"
				    break;
                }
				case STATEMENT.GETUNITMAXENERGY: {			// "UNGk"
					GetAttribute(GetIntFromStack(), 18);	// "maxenergy"
				    break;
                }
				case STATEMENT.GETUNITHASHEALTHBAR: {		// "UNGl"
					GetAttribute(GetIntFromStack(), 19);	// "hashealthbar"
				    break;
                }
				case STATEMENT.GETUNITHASENERGYBAR: {		// "UNGm"
					GetAttribute(GetIntFromStack(), 20);	// "hasenergybar"
				    break;
                }
				case STATEMENT.GETUNITENERGYPACKDELAY: {	// "UNGn"
					GetAttribute(GetIntFromStack(), 21);	// "energypack"
				    break;
                }
				case STATEMENT.GETUNITPARTICLESDAMAGE: {	// "UNGo"
					GetAttribute(GetIntFromStack(), 22);	// "harmfultoparticles"
				    break;
                }
				case STATEMENT.GETUNITSHIPHULLDAMAGES: {	// "UNGp"
					GetAttribute(GetIntFromStack(), 23);	// "causeshulldamage"
				    break;
                }
				case STATEMENT.GETUNITMIREDAMAGES: {		// "UNGq"
					GetAttribute(GetIntFromStack(), 24);	// "causesmiredamage"
				    break;
                }
				case STATEMENT.GETUNITMIREDAMAGEAMT: {		// "UNGr"
					GetAttribute(GetIntFromStack(), 25);	// "miredamageamt"
				    break;
                }
				case STATEMENT.GETUNITLATHEDAMAGEAMT: {		// "UNGs"
					GetAttribute(GetIntFromStack(), 26);	// "lathedamageamt"
				    break;
                }
				// The UNS shortcuts pop the value first and the unit id second, so a script pushes
				// id and value, and SetAttribute receives the fixed attribute number.
				case STATEMENT.SETUNITLATHETARGETS: {	// "UNS0"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 0, value);	// "lathetargets"
				    break;
                }
				case STATEMENT.SETUNITCREATEENERGYSOURCEWHENDESTROYED: {	// "UNS1"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 1, value);	// "createenergysourcewhendestroyed"
				    break;
                }
				case STATEMENT.SETUNITISENEMY: {	// "UNS2"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 2, value);	// "isenemy"
				    break;
                }
				case STATEMENT.SETUNITGROWSTRUC: {	// "UNS3"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 3, value);	// "shouldgrowstruc"
				    break;
                }
				case STATEMENT.SETUNITCREATEAMPGEMWHENDESTROYED: {	// "UNS4"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 4, value);	// "createampgemwhendestroyed"
				    break;
                }
				case STATEMENT.SETUNITCREATEFOOTPRINT: {	// "UNS5"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 5, value);	// "createfootprint"
				    break;
                }
				case STATEMENT.SETUNITMISSIONGOAL: {	// "UNS6"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 6, value);	// "ismissiongoal"
				    break;
                }
				case STATEMENT.SETUNITTAKEMAPSPACE: {	// "UNS7"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 7, value);	// "occupiesmapspace"
				    break;
                }
				case STATEMENT.SETUNITISBUILDING: {	// "UNS8"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 8, value);	// "isbuilding"
				    break;
                }
				// Cell input is converted to the centre of the cell, index times GRID_SIZE plus
				// GRID_SIZEHALF, before being stored as pixel coordinates.
				case STATEMENT.SETUNITCOORDS: {	// "UNSa"
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					int unitID = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitID);
					if(unit != null) {
						unit.coordX = posX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
						unit.coordY = posY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
					}
				    break;
                }
				case STATEMENT.SETUNITCOORDX: {	// "UNSb"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 10, value);	// "coordX"
				    break;
                }
				case STATEMENT.SETUNITCOORDY: {	// "UNSc"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 11, value);	// "coordY"
				    break;
                }
				// Pixel coordinates are stored as given, with no grid conversion or clamping.
				case STATEMENT.SETUNITPIXELCOORDS: {	// "UNSd"
					float posY = GetFloatFromStack();
					float posX = GetFloatFromStack();
					int unitID = GetIntFromStack();
					UnitManager unit = UnitManager.GetUnitByUID(unitID);
					if(unit != null) {
						unit.coordX = posX;
						unit.coordY = posY;
					}
				    break;
                }
				case STATEMENT.SETUNITPIXELCOORDX: {	// "UNSe"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 12, value);	// "pixelX"
				    break;
                }
				case STATEMENT.SETUNITPIXELCOORDY: {	// "UNSf"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 13, value);	// "pixelY"
				    break;
                }
				case STATEMENT.SETUNITRECEIVESPACKETS: {	// "UNSg"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 14, value);	// "receivespackets"
				    break;
                }
				case STATEMENT.SETUNITHEALTH: {	// "UNSh"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 15, value);	// "health"
				    break;
                }
				case STATEMENT.SETUNITMAXHEALTH: {	// "UNSi"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 16, value);	// "maxhealth"
				    break;
                }
				case STATEMENT.SETUNITENERGY: {	// "UNSj"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 17, value);	// "energy"
				    break;
                }
				case STATEMENT.SETUNITMAXENERGY: {	// "UNSk"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 18, value);	// "maxenergy"
				    break;
                }
				case STATEMENT.SETUNITHASHEALTHBAR: {	// "UNSl"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 19, value);	// "hashealthbar"
				    break;
                }
				case STATEMENT.SETUNITHASENERGYBAR: {	// "UNSm"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 20, value);	// "hasenergybar"
				    break;
                }
				case STATEMENT.SETUNITENERGYPACKDELAY: {	// "UNSn"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 21, value);	// "energypack"
				    break;
                }
				case STATEMENT.SETUNITPARTICLESDAMAGE: {	// "UNSo"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 22, value);	// "harmfultoparticles"
				    break;
                }
				case STATEMENT.SETUNITSHIPHULLDAMAGES: {	// "UNSp"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 23, value);	// "causeshulldamage"
				    break;
                }
				case STATEMENT.SETUNITMIREDAMAGES: {	// "UNSq"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 24, value);	// "causesmiredamage"
				    break;
                }
				case STATEMENT.SETUNITMIREDAMAGEAMT: {	// "UNSr"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 25, value);	// "miredamageamt"
				    break;
                }
				case STATEMENT.SETUNITLATHEDAMAGEAMT: {	// "UNSs"
					Data value = GetDataFromStack();
					SetAttribute(GetIntFromStack(), 26, value);	// "lathedamageamt"
				    break;
                }
				// The ship shortcuts mirror the unit ones: one ship id is popped and
				// GetShipAttribute is called with a fixed number.
				case STATEMENT.GETSHIPISDESTROYED: {	// "SPG6"
					GetShipAttribute(GetIntFromStack(), 6);	// "destroyed"
				    break;
                }
				case STATEMENT.GETSHIPTHRUSTMULTIPLIER: {	// "SPGt"
					GetShipAttribute(GetIntFromStack(), 19);	// "thrustmultiplier"
				    break;
                }
				case STATEMENT.GETSHIPROTATION: {	// "SPGr"
					GetShipAttribute(GetIntFromStack(), 11);	// "radians"
				    break;
                }
				case STATEMENT.GETSHIPROTATIONDEGREES: {	// "SPGd"
					GetShipAttribute(GetIntFromStack(), 12);	// "degrees"
				    break;
                }
				// Pushes the command module's cellX and cellY; an id that is not a CommandModule
				// pushes -1 and -1.
				case STATEMENT.GETSHIPCOORDS: {	// "SPGc"
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						stack.Push(new Data((destShip as CommandModule).cellX));
						stack.Push(new Data((destShip as CommandModule).cellY));
					} else {
						stack.Push(new Data(-1));
						stack.Push(new Data(-1));
					}
				    break;
                }
				case STATEMENT.GETSHIPCOORDX: {	// "SPGx"
					GetShipAttribute(GetIntFromStack(), 7);	// "cellX"
				    break;
                }
				case STATEMENT.GETSHIPCOORDY: {	// "SPGy"
					GetShipAttribute(GetIntFromStack(), 8);	// "cellY"
				    break;
                }
				// Pixel form of SPGc, read from the module's transform position.
				case STATEMENT.GETSHIPPIXELCOORDS: {	// "SPGp"
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						stack.Push(new Data((destShip as CommandModule).transform.position.x));
						stack.Push(new Data((destShip as CommandModule).transform.position.y));
					} else {
						stack.Push(new Data(-1));
						stack.Push(new Data(-1));
					}
				    break;
                }
				case STATEMENT.GETSHIPPIXELCOORDX: {	// "SPGi"
					GetShipAttribute(GetIntFromStack(), 9);	// "pixelX"
				    break;
                }
				case STATEMENT.GETSHIPPIXELCOORDY: {	// "SPGj"
					GetShipAttribute(GetIntFromStack(), 10);	// "pixelY"
				    break;
                }
				case STATEMENT.GETSHIPISENEMY: {	// "SPG0"
					GetShipAttribute(GetIntFromStack(), 0);	// "enemy"
				    break;
                }
				case STATEMENT.GETSHIPHULLSIZE: {	// "SPG1"
					GetShipAttribute(GetIntFromStack(), 1);	// "hullsize"
				    break;
                }
				case STATEMENT.GETSHIPHULLBUILT: {	// "SPG2"
					GetShipAttribute(GetIntFromStack(), 2);	// "hullbuilt"
				    break;
                }
				case STATEMENT.GETSHIPCMCOST: {	// "SPG3"
					GetShipAttribute(GetIntFromStack(), 3);	// "cmcost"
				    break;
                }
				case STATEMENT.GETSHIPCMBUILTAMT: {	// "SPG4"
					GetShipAttribute(GetIntFromStack(), 4);	// "cmbuiltamt"
				    break;
                }
				case STATEMENT.GETSHIPISCONNECTEDTOENERGYMINE: {	// "SPG5"
					GetShipAttribute(GetIntFromStack(), 5);	// "isconnectedtoenergymine"
				    break;
                }
				case STATEMENT.GETSHIPHASAMP: {	// "SPGa"
					GetShipAttribute(GetIntFromStack(), 13);	// "hasamp"
				    break;
                }
				case STATEMENT.GETSHIPHULLWIDTH: {	// "SPGw"
					GetShipAttribute(GetIntFromStack(), 14);	// "hullwidth"
				    break;
                }
				case STATEMENT.GETSHIPHULLHEIGHT: {	// "SPGh"
					GetShipAttribute(GetIntFromStack(), 15);	// "hullheight"
				    break;
                }
				case STATEMENT.GETSHIPENERGY: {	// "SPGe"
					GetShipAttribute(GetIntFromStack(), 16);	// "energy"
				    break;
                }
				case STATEMENT.GETSHIPENERGYCAP: {	// "SPGe"
					GetShipAttribute(GetIntFromStack(), 17);	// "energycap"
				    break;
                }
				// Ship setters pop the value first and then the ship id, then hand both to
				// SetShipAttribute with a fixed number.
				case STATEMENT.SETSHIPROTATION: {	// "SPSr"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 11, value);	// "radians"
				    break;
                }
				case STATEMENT.SETSHIPROTATIONDEGREES: {	// "SPSd"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 12, value);	// "degrees"
				    break;
                }
				case STATEMENT.SETSHIPTHRUSTMULTIPLIER: {	// "SPSt"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 19, value);	// "thrustmultiplier"
				    break;
                }
				// Pops y, x and the ship id, and moves a CommandModule to that cell through
				// SetPositionCell.
				case STATEMENT.SETSHIPCOORDS: {	// "SPSc"
					int posY = GetIntFromStack();
					int posX = GetIntFromStack();
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						(destShip as CommandModule).SetPositionCell(posX, posY);
					}
				    break;
                }
				case STATEMENT.SETSHIPCOORDX: {	// "SPSx"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 7, value);	// "cellX"
				    break;
                }
				case STATEMENT.SETSHIPCOORDY: {	// "SPSy"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 8, value);	// "cellY"
				    break;
                }
				// Pixel form of SPSc, passed to SetPosition as given.
				case STATEMENT.SETSHIPPIXELCOORDS: {	// "SPSp"
					float posY = GetFloatFromStack();
					float posX = GetFloatFromStack();
					int shipId = GetIntFromStack();
					Module destShip = Module.GetModuleByUID(shipId);
					if(destShip != null && destShip is CommandModule) {
						(destShip as CommandModule).SetPosition(posX, posY);
					}
				    break;
                }
				case STATEMENT.SETSHIPPIXELCOORDX: {	// "SPSi"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 9, value);	// "pixelX"
				    break;
                }
				case STATEMENT.SETSHIPPIXELCOORDY: {	// "SPSj"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 10, value);	// "pixelY"
				    break;
                }
				case STATEMENT.SETSHIPISENEMY: {	// "SPS0"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 0, value);	// "enemy"
				    break;
                }
				case STATEMENT.SETSHIPENERGY: {	// "SPS0"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 16, value);	// "energy"
				    break;
                }
				case STATEMENT.SETSHIPENERGYCAP: {	// "SPS0"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 17, value);	// "energycap"
				    break;
                }
				case STATEMENT.SETSHIPMODULESAMMO: {	// "SPSa"
					Data value = GetDataFromStack();
					SetShipAttribute(GetIntFromStack(), 18, value);	// "modulesAmmo"
				    break;
                }
				}

				// If _this_ UnitManager was destroyed in the script, stop processing.
				if(baseUnit == null) {
					// Unity objects compare equal to null once destroyed, so a statement that
					// destroyed this script's own unit stops the loop here. The index is not
					// advanced, and none of the end-of-run resets below happen.
					break;
				}

				// Logged on the statement that reaches the cap; the wrap-around below then
				// applies.
				if(commandsProcess >= MAX_COMMANDS) {
					DebugText.LogMessage(this, "WARNING: Exceeded max number of instructions(" + MAX_COMMANDS + ") per game loop.");
				}
				// Looping through the commands. Advancing to next command.
				// If there is no more commands, go back to the beginning of the program.
				++currentCommandIndex;
				// Reaching the end of the list, or hitting the statement cap, ends the call and
				// resets the script to index 0. A script that needs more than MAX_COMMANDS
				// statements to reach its end without a DELAY is cut off here and starts again
				// from 0 on the next call.
				if(currentCommandIndex >= commands.Count || commandsProcess >= MAX_COMMANDS) {
					// Reset the command index pointer back to the start of the program.
					currentCommandIndex = 0;

					// Clear the stack
					stack.Clear();
					// The call, while and loop stacks are emptied along with the value stack, so
					// loop frames or return addresses left by an unfinished construct do not carry
					// into the next run. The local and global heaps are kept.
					callStack.Clear();
					whileStack.Clear();
					loopStack.Clear();

					// reset the delay
					if(!bypassDelay) {
						// An ordinary run starts the next pass with no pending delay.
						delay = 0;
						currentDelayCount = 0;
					} else {
						// After AWAKE or GAMELOADED, control returns to the index the ordinary run
						// had parked. The delay fields are left alone, so a pending delay
						// continues counting.
						currentCommandIndex = bypassDelaycci;
					}

					// This break just to be clear we're breaking out after the first script run.
					break;
				} else if(!bypassDelay && delay > 0) {
					// A DELAY executed during an ordinary run ends the call here. The index
					// already points past the DELAY, which is where the run resumes once the count
					// has elapsed.
					break;
				}
			}
		}
	}
}
