/*
 * Runs one compiled script as a stack-based interpreter core, holding its command list, operand
 * and control stacks, variable heap and timing counters. Cores are taken from and returned to a
 * pool on GameSpace.instance, and assigning baseUnit adds the core to
 * GameSpace.instance.activeCrplCores or, when null, removes it. Compile fetches source by
 * scriptName from the script manager, runs CrplCompiler, resets run state and seeds the heap from
 * inputVars, with values in setInputVars taking precedence. The update entry points pass flag
 * combinations to ProcessCommands, while the stack helpers, Compare and Math pop operands from
 * stack and push results back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CrplCore {

	private const int MAX_COMMANDS = 1000000;

	// set inputVars in the script
	public Dictionary<string, Data> inputVars;
    // input vars set by the user at runtime, these will override the values in inputVars
	public Dictionary<string, Data> setInputVars = new Dictionary<string, Data>();

	// set by BaseUnit to allow the scripts to do something after
	// the machine finishes it's command queue
	public bool operateWhilePaused;

	/// <summary>
	/// Excluded from serialization; a null name means no script, so Compile returns false and the
	/// constructor and pool skip compiling.
	/// </summary>
	[NonSerialized]
	public string scriptName;
	public List<Command> commands;
	public Dictionary<string, int> funcTable;
	

	/// <summary>
	/// Operand stack that the Get*FromStack helpers, Compare and Math pop from and push onto;
	/// Compile and ResetCore both empty it.
	/// </summary>
	public Stack<Data> stack = new Stack<Data>();
	public Stack<Data> loopStack = new Stack<Data>();
	public Stack<Data> whileStack = new Stack<Data>();
	public Stack<int> callStack = new Stack<int>();

	// when a heap item is set, it shows up in the info panel if one is opened
	public Dictionary<string, Data> heap = new Dictionary<string, Data>();
	
	// things in the notPersist set are removed from the heap on a CompileCore call
	public HashSet<string> notPersist = new HashSet<string> ();

	private GameObject infoPanel;
	private int currentCommandIndex;
	private int delay;
	private int currentDelayCount;

	// how many times the program has ran an update loop while this core was active
	private int updateCount;

	/// <summary>
	/// One slot per command, allocated in Compile to commands.Count; ResetCore sets it to null
	/// until the next Compile.
	/// </summary>
	private int[] onceArray;
	private int invocationCount;

	// holds time values for anything that needs to be timed, such as
	// reloading.  The script is allowed to use any difference of times
	// currently
	private int[] timers = new int[4];
	
	private ICoreHolder _baseUnit;
	public ICoreHolder baseUnit {
		get {
			return _baseUnit;
		}
		// The setter registers the core: a non-null holder adds it to activeCrplCores and null
		// removes it, so ResetCore's null assignment also unregisters a pooled core.
		set {
            _baseUnit = value;
            if (_baseUnit == null) {
                GameSpace.instance.activeCrplCores.Remove (this);
            } else {
                GameSpace.instance.activeCrplCores.Add (this);
            }
		}
	}

	private int version = 1;

	private bool preProcessed = false;
	private bool gameLoadedProcessed = false;

	private bool bypassDelay;
	private int bypassDelaycci;

	/// <summary>
	/// A pooled core was already cleared by ResetCore before being pushed, so only the holder and
	/// script name need setting; with a null scriptName no compile happens and commands stays null.
	/// </summary>
	public static CrplCore GetCoreFromPool(ICoreHolder baseUnit, string scriptName){
		if(GameSpace.instance.corePool.Count == 0){
            return new CrplCore(baseUnit, scriptName);
		} else {
			CrplCore core = GameSpace.instance.corePool.Pop();
			core.baseUnit = baseUnit;
			core.scriptName = scriptName;
			if(scriptName != null){
				core.Compile();
			}
			return core;
		}
	}
	
	/// <summary>
	/// The reset happens before the size check, so a core is always cleared and unregistered, but
	/// it is kept only while the pool holds fewer than 1000 cores.
	/// </summary>
	public static void ReturnCoreToPool(CrplCore core){
        core.ResetCore();
        if (GameSpace.instance.corePool.Count < 1000) {
            GameSpace.instance.corePool.Push(core);
        }
	}
	
	public CrplCore(ICoreHolder baseUnit, string scriptName) {
		// Assigned through the property, so the new core is registered as active before it
		// compiles.
		this.baseUnit = baseUnit;
		this.scriptName = scriptName;
		if(scriptName != null){
			Compile();
		}
	}
	
	/// <summary>
	/// Unlike Compile, this also clears setInputVars and notPersist and restores preProcessed and
	/// gameLoadedProcessed, so the one-time updates run again for the next use.
	/// </summary>
	public void ResetCore(){
		scriptName = null;
		commands = null;
		funcTable = null;
		inputVars = null;
		
		stack.Clear ();
		loopStack.Clear ();
		whileStack.Clear ();
		callStack.Clear ();
		heap.Clear ();
		setInputVars.Clear ();
		notPersist.Clear ();
		
		infoMessageResult = -1;
		infoPanel = null;
		
		currentCommandIndex = 0;
		delay = 0;
		currentDelayCount = 0;
		updateCount = 0;
		onceArray = null;
		// A fresh array of the same length (4) replaces the old one instead of zeroing it in
		// place.
		timers = new int[timers.Length];
		invocationCount = 0;
		
		baseUnit = null;
		
		preProcessed = false;
		gameLoadedProcessed = false;

        // Each reset draws a new seed from GameSpace.instance.Rand.
        signalGeneratorRandSeed = GameSpace.instance.Rand ();
	}
	
	~CrplCore() {
	}

	public void PreGameUpdate(){
        // preProcessed makes this run at most once between resets; Compile does not clear the
        // flag.
        if (!preProcessed) {
			ProcessCommands (true, false, false, false);
			preProcessed = true;
        }
	}

	public void GameLoadedGameUpdate(){
        // Guarded by gameLoadedProcessed the same way, and only ResetCore clears it.
        if (!gameLoadedProcessed) {
			ProcessCommands (false, false, true, false);
			gameLoadedProcessed = true;
        }
	}
	
	public void GameUpdate(bool final, bool paused = false) {
        // When paused the counters stay fixed, but ProcessCommands still runs with paused set to
        // true.
        if (!paused) {
            updateCount++;
            invocationCount++;
		}
		ProcessCommands(false, final, false, paused);
	}

	public void SetVar(string varName, Data d){
		heap [varName] = d;
	}

	/// <summary>
	/// A missing name yields a new default Data that is not stored, so reading never creates heap
	/// entries.
	/// </summary>
	public Data GetVar(string varName){
		if(heap.ContainsKey(varName)){
			return heap[varName];
		} else {
            return new Data();
		}
	}

	public void ClearInputVars(){
		setInputVars.Clear ();
		// Recompiling after the clear rebuilds the heap from the script's own inputVars defaults,
		// and it also resets all other run state.
		Compile ();
	}
	
	// scriptName used to obtain the raw code from source and store with core
	
	public bool Compile(){
		// No state is reset on this early return.
		if (scriptName == null) {
			return false;
		}
		
		string rawCode = GameSpace.instance.scriptManager.GetScript(scriptName);
		string message;
		

        CrplCompiler compiler = new CrplCompiler();
		// commands, funcTable and inputVars are replaced through the out parameters; compileResult
		// is returned only after the state below is reset.
		bool compileResult = compiler.Compile (scriptName, rawCode, out message, out commands, out funcTable, out inputVars, false);
		
		delay = 0;
		currentDelayCount = 0;
		
		currentCommandIndex = 0;
		updateCount = 0;
		onceArray = null;
		
		for (int i = 0; i < timers.Length; i++) {
			timers[i] = 0;
		}
		loopStack.Clear ();
		whileStack.Clear ();
		callStack.Clear ();
		stack.Clear ();
		// The whole heap is cleared, so values stored earlier with SetVar do not survive a
		// compile.
		heap.Clear ();
		
		onceArray = new int[commands.Count];
		
		// Only keys the script declares are seeded. For example, with inputVars {Speed: 2} and
		// setInputVars {Speed: 5}, the heap gets Speed = 5, and a setInputVars key the script does
		// not declare is ignored.
		foreach(KeyValuePair<string, Data> entry in inputVars) {
			if(setInputVars.ContainsKey(entry.Key)){
				heap[entry.Key] = setInputVars[entry.Key];
			} else {
				heap[entry.Key] = entry.Value;
			}
		}
		
		return compileResult;
	}
	
	// helper functions to get data from stack
	// not used when working with commands of type Data
	private Data GetDataFromStack(){
		if(stack.Count > 0){
			return stack.Pop ();
		} else {
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
			return new Data();
		}
	}
	private int GetIntFromStack(){
		if(stack.Count > 0){
			return stack.Pop ().GetInt();
		} else {
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
			return 0;
		}
	}
	private float GetFloatFromStack(){
		if(stack.Count > 0){
			return stack.Pop ().GetFloat();
		} else {
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
			return 0;
		}
	}
	private string GetStringFromStack(){
		if(stack.Count > 0){
			return stack.Pop ().GetString();
		} else {
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
			return string.Empty;
		}
	}
	private List<Data> GetListFromStack(){
		if(stack.Count > 0){
			return stack.Pop ().GetList();
		} else {
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
			return new List<Data>();
		}
	}

	/// <summary>
	/// d2 is the top of the stack (right operand) and d1 is beneath it (left operand), and a
	/// missing operand becomes Data(0). For example, pushing 3 then 5 and running LT tests 3 &lt; 5
	/// and pushes 1.
	/// </summary>
	private void Compare(STATEMENT s){
		
		Data d1, d2;
		if(stack.Count > 0){
			d2 = stack.Pop();
		} else {
			d2 = new Data(0);
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
		}
		if(stack.Count > 0){
			d1 = stack.Pop();
		} else {
			d1 = new Data(0);
			DebugText.LogMessage(this, "WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
		}
		
		bool result = false;
		Data.TYPE t1 = d1.GetType();
		Data.TYPE t2 = d2.GetType();

		// Float wins if either side is float, strings are compared only when both are strings, and
		// everything else uses GetInt. For example, int 2 LT float 2.5 compares 2.0 < 2.5.
		if (t1 == Data.TYPE.FLOAT || t2 == Data.TYPE.FLOAT) {
			if (s == STATEMENT.GT) {
				result = d1.GetFloat() > d2.GetFloat();
			} else if (s == STATEMENT.GTE) {
				result = d1.GetFloat() >= d2.GetFloat();
			} else if (s == STATEMENT.LT) {
				result = d1.GetFloat() < d2.GetFloat();
			} else if (s == STATEMENT.LTE) {
				result = d1.GetFloat() <= d2.GetFloat();
			} else if (s == STATEMENT.EQ) {
				result = d1.GetFloat() == d2.GetFloat();
			} else if (s == STATEMENT.NEQ) {
				result = !(d1.GetFloat() == d2.GetFloat());
			}
		} else if (t1 == Data.TYPE.STRING && t2 == Data.TYPE.STRING) {
			if (s == STATEMENT.GT) {
				// The ordering tests use String.Compare, which is culture-sensitive, while EQ and
				// NEQ use the == and != operators, which compare ordinally.
				result = String.Compare(d1.GetString(), d2.GetString()) > 0;
			} else if (s == STATEMENT.GTE) {
				result = String.Compare(d1.GetString(), d2.GetString()) >= 0;
			} else if (s == STATEMENT.LT) {
				result = String.Compare(d1.GetString(), d2.GetString()) < 0;
			} else if (s == STATEMENT.LTE) {
				result = String.Compare(d1.GetString(), d2.GetString()) <= 0;
			} else if (s == STATEMENT.EQ) {
				result = d1.GetString() == d2.GetString();
			} else if (s == STATEMENT.NEQ) {
				result = d1.GetString() != d2.GetString();
			}
		} else {
			if (s == STATEMENT.GT) {
				result = d1.GetInt() > d2.GetInt();
			} else if (s == STATEMENT.GTE) {
				result = d1.GetInt() >= d2.GetInt();
			} else if (s == STATEMENT.LT) {
				result = d1.GetInt() < d2.GetInt();
			} else if (s == STATEMENT.LTE) {
				result = d1.GetInt() <= d2.GetInt();
			} else if (s == STATEMENT.EQ) {
				result = d1.GetInt() == d2.GetInt();
			} else if (s == STATEMENT.NEQ) {
				result = !(d1.GetInt() == d2.GetInt());
			}
		}
		// Truth is pushed as int 1 or 0, and a statement matching no branch leaves result false,
		// so it pushes 0.
		if(result){
			stack.Push (new Data(1));
		} else {
			stack.Push (new Data(0));
		}
	}
	
	/// <summary>
	/// Operands are ordered as in Compare: pushing 7 then 2 and running SUB gives 5. Int DIV
	/// truncates (7/2 gives 3), while a float on either side gives 3.5. Int DIV or MOD by zero
	/// throws DivideByZeroException, and the float branch yields infinity or NaN.
	/// </summary>
	private void Math(STATEMENT s){
		Data d1, d2;
		if(stack.Count > 0){
			d2 = stack.Pop();
		} else {
			d2 = new Data(0);
			DebugText.LogMessage(this, "WARNING: Taking item from and empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
		}
		if(stack.Count > 0){
			d1 = stack.Pop();
		} else {
			DebugText.LogMessage(this, "WARNING: Taking item from and empty stack: " + commands[currentCommandIndex].statement + " at line " + commands[currentCommandIndex].lineNumber);
			d1 = new Data(0);
		}
		
		if(d1.GetType() == Data.TYPE.FLOAT || d2.GetType() == Data.TYPE.FLOAT){
			float result = 0;
			if(s == STATEMENT.ADD){
				result = d1.GetFloat() + d2.GetFloat();
			} else if (s == STATEMENT.SUB){
				result = d1.GetFloat() - d2.GetFloat();
			} else if (s == STATEMENT.MUL){
				result = d1.GetFloat() * d2.GetFloat();
			} else if (s == STATEMENT.DIV){
				result = d1.GetFloat() / d2.GetFloat();
			} else if (s == STATEMENT.MOD){
				result = d1.GetFloat() % d2.GetFloat();
			}
			stack.Push (new Data(result));
		} else {
			int result = 0;
			if(s == STATEMENT.ADD){
				result = d1.GetInt() + d2.GetInt();
			} else if (s == STATEMENT.SUB){
				result = d1.GetInt() - d2.GetInt();
			} else if (s == STATEMENT.MUL){
				result = d1.GetInt() * d2.GetInt();
			} else if (s == STATEMENT.DIV){
				result = d1.GetInt() / d2.GetInt();
			} else if (s == STATEMENT.MOD){
				result = d1.GetInt() % d2.GetInt();
			}
			stack.Push (new Data(result));
		}
	}

	/// <summary>
	/// Reassigned in ResetCore from GameSpace.instance.Rand.
	/// </summary>
	private double signalGeneratorRandSeed = 0;

    /// <summary>
    /// Starts at -1 and is set back to -1 by ResetCore.
    /// </summary>
    private int infoMessageResult = -1;
}       // end class CrplCore
