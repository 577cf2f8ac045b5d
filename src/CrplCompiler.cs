/*
 * Compiles script text in one pass, line by line, into three outputs: a flat command list, a table
 * from upper-case function name to the index of its FUNC command, and the declared input variables
 * with their defaults. Each token becomes one command, except input variables, brackets and
 * comments, which add none. Block words are emitted without a target and patched through SetTarget
 * when their closing word arrives, using the stack of open Blocks. Calls are checked only after
 * the whole text is read, so a call may come before its function. Compile wraps this with a cache
 * keyed by script name and checked against the exact text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Turns the text of a script into the commands CrplCore runs.
/// <para>
/// The language is reverse Polish: words are separated by white space and run left to right on
/// the stack. A word is the name of a CrplCore.STATEMENT in any case ("dup", "GetListElement").
/// Besides words a script has:
///   # comment                       to the end of the line
///   12  -3  1.5  "some text"        int, float and string literals (PUSH)
///   <-name ->name -?name --name     read, write, exists and delete a variable of this script
///   <-*name ->*name -?*name --*name the same for a global variable
///   $name:value                     an input variable with its default (int, float or string)
///   :name                           starts function name (a FUNC header); :awake, :destroyed and
///                                   :gameloaded are run by the core when those events happen
///   @name                           calls function name
///   cond if ... [else ...] endif
///   while cond repeat ... endwhile
///   limit start do ... loop         (i, j, k read the loop indices)
///   once ... endonce
///   break                           leaves the innermost while or do loop
///   return                          leaves the function
///   ( )                             ignored, they only group words for the reader
/// The block words carry the index of the command they jump to, matched here.
/// </para>
/// </summary>
public class CrplCompiler {

    /// <summary>
    /// A compile result kept in GameSpace.compileCache under the script name; it is reused while
    /// the script's text stays the same.
    /// </summary>
    public class CachedCompile {
        /// <summary>
        /// The exact text compiled, compared whole on lookup. Any change, even in white space,
        /// recompiles.
        /// </summary>
        public string rawCode;
        public bool success;
        public string message;
        public List<CrplCore.Command> commands;
        public Dictionary<string, int> funcTable;
        public Dictionary<string, CrplCore.Data> inputVars;
    }

    // An open block while compiling: where it starts and what still needs its end index.
    private class Block {
        public CrplCore.STATEMENT kind;     // IF, WHILE, DO or ONCE
        /// <summary>
        /// Index of the opening command, which endif, loop or endonce patches with its jump target.
        /// </summary>
        public int index;
        public int lineNumber;
        public int middleIndex = -1;        // the ELSE of an IF, the REPEAT of a WHILE
        public List<int> exits = new List<int>();   // BREAK and RETURN commands leaving this loop
    }

    /// <summary>
    /// Built once by Words and shared by every compiler instance.
    /// </summary>
    private static Dictionary<string, CrplCore.STATEMENT> words;

    /// <summary>
    /// Numbers are recognized only in these plain decimal forms: an optional sign, digits, an
    /// optional point and an optional exponent, as in 12, -3, 1.5, .5 or 2e3.
    /// </summary>
    private static readonly Regex intPattern = new Regex(@"^[+-]?[0-9]+$");
    private static readonly Regex floatPattern = new Regex(@"^[+-]?([0-9]+\.?[0-9]*|\.[0-9]+)([eE][+-]?[0-9]+)?$");

    /// <summary>
    /// Per-compile state, reset at the start of CompileCode. One compiler can compile many scripts
    /// in turn, but only one at a time.
    /// </summary>
    private List<CrplCore.Command> commands;
    private Dictionary<string, int> funcTable;
    private Dictionary<string, CrplCore.Data> inputVars;
    private List<Block> blocks;
    // Function calls are checked once all function headers are known.
    private List<KeyValuePair<string, int>> calls;
    /// <summary>
    /// Set by Fail. Compile puts the script name in front of it.
    /// </summary>
    private string error;

    /// <summary>
    /// Compiles rawCode. On failure it returns false, message names the line, and the outputs are
    /// empty (never null), so a core with a broken script runs nothing. Unless forceRecompile is
    /// set, an unchanged script comes from GameSpace.compileCache.
    /// </summary>
    public bool Compile(string scriptName, string rawCode, out string message, out List<CrplCore.Command> commands, out Dictionary<string, int> funcTable, out Dictionary<string, CrplCore.Data> inputVars, bool forceRecompile) {
        Dictionary<string, CachedCompile> cache = null;
        if (GameSpace.instance != null) {
            cache = GameSpace.instance.compileCache;
        }

        CachedCompile cached;
        // forceRecompile skips this lookup, but the fresh result still replaces the cache entry
        // below. A null script name bypasses the cache both ways.
        if (!forceRecompile && cache != null && scriptName != null && cache.TryGetValue(scriptName, out cached) && cached.rawCode == rawCode) {
            message = cached.message;
            // The caller gets new lists and tables, so adding to or removing from them leaves the
            // cached ones unchanged.
            commands = new List<CrplCore.Command>(cached.commands);
            funcTable = new Dictionary<string, int>(cached.funcTable);
            inputVars = new Dictionary<string, CrplCore.Data>(cached.inputVars);
            return cached.success;
        }

        bool success;
        // A missing script is a failure that is cached like any other, so a later call with null
        // text reuses it.
        if (rawCode == null) {
            success = false;
            message = "ERROR in " + scriptName + ": script not found.";
            this.commands = new List<CrplCore.Command>();
            this.funcTable = new Dictionary<string, int>();
            this.inputVars = new Dictionary<string, CrplCore.Data>();
        } else {
            success = CompileCode(rawCode);
            if (success) {
                message = scriptName + ": OK (" + this.commands.Count + " commands, " + this.funcTable.Count + " functions, " + this.inputVars.Count + " input variables)";
            } else {
                message = "ERROR in " + scriptName + " " + error;
                this.commands = new List<CrplCore.Command>();
                this.funcTable = new Dictionary<string, int>();
                this.inputVars = new Dictionary<string, CrplCore.Data>();
            }
        }

        commands = this.commands;
        funcTable = this.funcTable;
        inputVars = this.inputVars;

        if (cache != null && scriptName != null) {
            CachedCompile entry = new CachedCompile();
            entry.rawCode = rawCode;
            entry.success = success;
            entry.message = message;
            // Copied again so the cache does not share lists with the ones just handed out.
            entry.commands = new List<CrplCore.Command>(commands);
            entry.funcTable = new Dictionary<string, int>(funcTable);
            entry.inputVars = new Dictionary<string, CrplCore.Data>(inputVars);
            cache[scriptName] = entry;
        }
        return success;
    }

    private bool CompileCode(string rawCode) {
        commands = new List<CrplCore.Command>();
        funcTable = new Dictionary<string, int>();
        inputVars = new Dictionary<string, CrplCore.Data>();
        blocks = new List<Block>();
        calls = new List<KeyValuePair<string, int>>();
        error = null;

        // Splitting on newline and trimming a trailing carriage return gives LF and CRLF text the
        // same line numbers.
        string[] lines = rawCode.Split('\n');
        int lineNumber = 0;
        for (int l = 0; l < lines.Length; l++) {
            lineNumber = l + 1;
            string line = lines[l].TrimEnd('\r');
            int pos = 0;
            while (pos < line.Length) {
                char c = line[pos];
                // Brackets are dropped like white space, so "( 3 4 )" compiles the same as "3 4".
                if (char.IsWhiteSpace(c) || c == '(' || c == ')') {
                    pos++;
                } else if (c == '#') {
                    // A # ends the line whether it starts a token or directly follows one. Inside
                    // a string it is kept, because strings are read straight to the closing quote.
                    break;
                } else if (c == '"') {
                    // No escapes: a string ends at the next quote on the same line, so it cannot
                    // hold a quote or a line break. For example, "a b" pushes the text a b.
                    int end = line.IndexOf('"', pos + 1);
                    if (end < 0) {
                        return Fail(lineNumber, "string not closed: " + line.Substring(pos));
                    }
                    commands.Add(new CrplCore.Command(CrplCore.STATEMENT.PUSH, line.Substring(pos + 1, end - pos - 1), lineNumber));
                    pos = end + 1;
                } else if (c == '$') {
                    // The colon must fall inside the same token. "$speed:1.5" works, while "$speed
                    // :1.5" fails because the space comes before the colon.
                    int colon = line.IndexOf(':', pos);
                    int space = IndexOfSeparator(line, pos);
                    if (colon < 0 || colon > space) {
                        return Fail(lineNumber, "input variable needs a default value ($name:value): " + line.Substring(pos, space - pos));
                    }
                    string name = line.Substring(pos + 1, colon - pos - 1);
                    if (name.Length == 0) {
                        return Fail(lineNumber, "input variable without a name");
                    }
                    string valueText;
                    bool isString = false;
                    // A quoted default may contain spaces: $title:"Hello world" stores the string
                    // Hello world.
                    if (colon + 1 < line.Length && line[colon + 1] == '"') {
                        int end = line.IndexOf('"', colon + 2);
                        if (end < 0) {
                            return Fail(lineNumber, "string not closed: " + line.Substring(colon + 1));
                        }
                        valueText = line.Substring(colon + 2, end - colon - 2);
                        isString = true;
                        pos = end + 1;
                    } else {
                        space = IndexOfSeparator(line, colon + 1);
                        valueText = line.Substring(colon + 1, space - colon - 1);
                        pos = space;
                    }
                    if (inputVars.ContainsKey(name)) {
                        return Fail(lineNumber, "input variable $" + name + " is declared twice");
                    }
                    // A default that is not a number is kept as text, so $mode:fast stores the
                    // string fast and $count:5 stores the int 5.
                    CrplCore.Data value = isString ? new CrplCore.Data(valueText) : ParseNumber(valueText);
                    if (value == null) {
                        value = new CrplCore.Data(valueText);
                    }
                    // Input variables add no command. They only fill the table handed back to the
                    // caller.
                    inputVars[name] = value;
                } else {
                    int end = IndexOfSeparator(line, pos);
                    string token = line.Substring(pos, end - pos);
                    pos = end;
                    if (!AddToken(token, lineNumber)) {
                        return false;
                    }
                }
            }
        }

        // A block still open at the end fails here, naming the line where it was opened.
        if (!CloseBlocksCheck(lineNumber, "the end of the script")) {
            return false;
        }
        foreach (KeyValuePair<string, int> call in calls) {
            // Calls are matched in upper case against funcTable, so @Fire finds :fire. Because the
            // check runs only here, after all headers are known, a call may come before its
            // function.
            if (!funcTable.ContainsKey(call.Key.ToUpper())) {
                return Fail(call.Value, "function not found: @" + call.Key);
            }
        }
        // Closes the last function: running off its end returns to the caller.
        commands.Add(new CrplCore.Command(CrplCore.STATEMENT.EOS, lineNumber));
        return true;
    }

    // A token ends at white space, a bracket, a comment or a string.
    private static int IndexOfSeparator(string line, int start) {
        int i = start;
        while (i < line.Length) {
            char c = line[i];
            if (char.IsWhiteSpace(c) || c == '(' || c == ')' || c == '#' || c == '"') {
                break;
            }
            i++;
        }
        return i;
    }

    private static CrplCore.Data ParseNumber(string token) {
        // An int literal too large for int fails TryParse and falls through to the float test, so
        // 3000000000 becomes a float.
        if (intPattern.IsMatch(token)) {
            int i;
            if (int.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i)) {
                return new CrplCore.Data(i);
            }
        }
        if (floatPattern.IsMatch(token)) {
            float f;
            // The invariant culture keeps the point as the decimal separator under every system
            // locale.
            if (float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
                return new CrplCore.Data(f);
            }
        }
        return null;
    }

    private bool AddToken(string token, int lineNumber) {
        // Numbers are tried first, so "-3" is a literal. "--3" matches neither pattern and falls
        // through to the delete prefix with the name 3.
        CrplCore.Data number = ParseNumber(token);
        if (number != null) {
            CrplCore.Command push;
            if (number.GetType() == CrplCore.Data.TYPE.INT) {
                push = new CrplCore.Command(CrplCore.STATEMENT.PUSH, number.GetInt(), lineNumber);
            } else {
                push = new CrplCore.Command(CrplCore.STATEMENT.PUSH, number.GetFloat(), lineNumber);
            }
            commands.Add(push);
            return true;
        }

        if (token.Length >= 2) {
            string prefix = token.Substring(0, 2);
            // The two-character prefixes are checked before the : and @ forms. For example,
            // ->*score becomes WRITEGLOBAL with the name score.
            if (prefix == "<-" || prefix == "->" || prefix == "-?" || prefix == "--") {
                return AddVariable(prefix, token.Substring(2), lineNumber);
            }
        }
        if (token[0] == ':') {
            return AddFunction(token.Substring(1), lineNumber);
        }
        if (token[0] == '@') {
            string name = token.Substring(1);
            if (name.Length == 0) {
                return Fail(lineNumber, "@ without a function name");
            }
            calls.Add(new KeyValuePair<string, int>(name, lineNumber));
            // The CALL keeps the name as written. Only the end-of-script check upper-cases it.
            commands.Add(new CrplCore.Command(CrplCore.STATEMENT.CALL, name, lineNumber));
            return true;
        }

        // Words are matched in lower case, so IF, If and if are the same word.
        string word = token.ToLowerInvariant();
        switch (word) {
            case "if":
                OpenBlock(CrplCore.STATEMENT.IF, lineNumber);
                return true;
            case "else": {
                Block b = InnermostBlock();
                if (b == null || b.kind != CrplCore.STATEMENT.IF) {
                    return Fail(lineNumber, "else without if");
                }
                if (b.middleIndex >= 0) {
                    return Fail(lineNumber, "second else for the if at line " + b.lineNumber);
                }
                // The ELSE index is kept so that endif can point the IF at it.
                b.middleIndex = commands.Count;
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.ELSE, lineNumber));
                return true;
            }
            case "endif": {
                Block b = InnermostBlock();
                if (b == null || b.kind != CrplCore.STATEMENT.IF) {
                    return Fail(lineNumber, "endif without if");
                }
                int endIndex = commands.Count;
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.ENDIF, lineNumber));
                // Example: "1 if 2 else 3 endif" gives PUSH 1 at 0, IF at 1, PUSH 2 at 2, ELSE at
                // 3, PUSH 3 at 4 and ENDIF at 5. The IF gets target 3 and the ELSE gets target 5.
                // Without an else, the IF targets the ENDIF.
                if (b.middleIndex >= 0) {
                    SetTarget(b.index, b.middleIndex);
                    SetTarget(b.middleIndex, endIndex);
                } else {
                    SetTarget(b.index, endIndex);
                }
                blocks.RemoveAt(blocks.Count - 1);
                return true;
            }
            case "while":
                OpenBlock(CrplCore.STATEMENT.WHILE, lineNumber);
                return true;
            case "repeat": {
                Block b = InnermostBlock();
                if (b == null || b.kind != CrplCore.STATEMENT.WHILE) {
                    return Fail(lineNumber, "repeat without while");
                }
                if (b.middleIndex >= 0) {
                    return Fail(lineNumber, "second repeat for the while at line " + b.lineNumber);
                }
                b.middleIndex = commands.Count;
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.REPEAT, lineNumber));
                return true;
            }
            case "endwhile": {
                Block b = InnermostBlock();
                if (b == null || b.kind != CrplCore.STATEMENT.WHILE) {
                    return Fail(lineNumber, "endwhile without while");
                }
                if (b.middleIndex < 0) {
                    return Fail(lineNumber, "the while at line " + b.lineNumber + " has no repeat");
                }
                int endIndex = commands.Count;
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.ENDWHILE, lineNumber));
                // Only REPEAT and the exits get the ENDWHILE index. The WHILE command and the
                // ENDWHILE itself are given no target here.
                SetTarget(b.middleIndex, endIndex);
                CloseLoop(b, endIndex);
                return true;
            }
            case "do":
                OpenBlock(CrplCore.STATEMENT.DO, lineNumber);
                return true;
            case "loop": {
                Block b = InnermostBlock();
                if (b == null || b.kind != CrplCore.STATEMENT.DO) {
                    return Fail(lineNumber, "loop without do");
                }
                int endIndex = commands.Count;
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.LOOP, lineNumber));
                // The DO command and every break or return inside this loop target the LOOP
                // command's index.
                SetTarget(b.index, endIndex);
                CloseLoop(b, endIndex);
                return true;
            }
            case "once":
                OpenBlock(CrplCore.STATEMENT.ONCE, lineNumber);
                return true;
            case "endonce": {
                Block b = InnermostBlock();
                if (b == null || b.kind != CrplCore.STATEMENT.ONCE) {
                    return Fail(lineNumber, "endonce without once");
                }
                int endIndex = commands.Count;
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.ENDONCE, lineNumber));
                SetTarget(b.index, endIndex);
                blocks.RemoveAt(blocks.Count - 1);
                return true;
            }
            case "break": {
                // InnermostLoop skips any if or once blocks in between, so in "do if break endif
                // loop" the BREAK targets the LOOP.
                Block loop = InnermostLoop();
                if (loop == null) {
                    return Fail(lineNumber, "break outside a while or do loop");
                }
                loop.exits.Add(commands.Count);
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.BREAK, lineNumber));
                return true;
            }
            case "return": {
                // Inside a loop the RETURN also carries the loop's end, so the loop's frame is
                // dropped; elsewhere it has no argument.
                Block loop = InnermostLoop();
                // Only the innermost loop records this return. Enclosing loops are not told about
                // it.
                if (loop != null) {
                    loop.exits.Add(commands.Count);
                }
                commands.Add(new CrplCore.Command(CrplCore.STATEMENT.RETURN, lineNumber));
                return true;
            }
        }

        CrplCore.STATEMENT statement;
        // Any remaining token must be a statement name. The table leaves out the words handled
        // above, so "push" or "func" written in a script is an unknown word.
        if (Words().TryGetValue(word, out statement)) {
            commands.Add(new CrplCore.Command(statement, lineNumber));
            return true;
        }
        return Fail(lineNumber, "unknown word: " + token);
    }

    private bool AddVariable(string prefix, string name, int lineNumber) {
        // A * right after the prefix makes the variable global. "<-*" alone fails because the name
        // left over is empty.
        bool global = name.StartsWith("*");
        if (global) {
            name = name.Substring(1);
        }
        if (name.Length == 0) {
            return Fail(lineNumber, prefix + (global ? "*" : "") + " without a variable name");
        }
        CrplCore.STATEMENT statement;
        if (prefix == "<-") {
            statement = global ? CrplCore.STATEMENT.READGLOBAL : CrplCore.STATEMENT.READ;
        } else if (prefix == "->") {
            statement = global ? CrplCore.STATEMENT.WRITEGLOBAL : CrplCore.STATEMENT.WRITE;
        } else if (prefix == "-?") {
            statement = global ? CrplCore.STATEMENT.EXISTSGLOBAL : CrplCore.STATEMENT.EXISTS;
        } else {
            statement = global ? CrplCore.STATEMENT.DELETEGLOBAL : CrplCore.STATEMENT.DELETE;
        }
        commands.Add(new CrplCore.Command(statement, name, lineNumber));
        return true;
    }

    private bool AddFunction(string name, int lineNumber) {
        if (name.Length == 0) {
            return Fail(lineNumber, ": without a function name");
        }
        // A function header may not fall inside an open block, so each block closes within the
        // function that opened it.
        if (!CloseBlocksCheck(lineNumber, "function :" + name)) {
            return false;
        }
        // Names are keyed in upper case, so :Fire and :fire clash as duplicates. The FUNC command
        // keeps the spelling as written.
        string key = name.ToUpper();
        if (funcTable.ContainsKey(key)) {
            return Fail(lineNumber, "function :" + name + " is defined twice");
        }
        // The table maps the name to this FUNC command's index.
        funcTable[key] = commands.Count;
        commands.Add(new CrplCore.Command(CrplCore.STATEMENT.FUNC, name, lineNumber));
        return true;
    }

    // Blocks may not run across a function header or past the end of the script.
    private bool CloseBlocksCheck(int lineNumber, string where) {
        if (blocks.Count > 0) {
            Block b = blocks[blocks.Count - 1];
            // The error names the line of the innermost open block and quotes the line where the
            // check ran.
            return Fail(b.lineNumber, "'" + BlockWord(b.kind) + "' is not closed before " + where + " (line " + lineNumber + ")");
        }
        return true;
    }

    private static string BlockWord(CrplCore.STATEMENT kind) {
        // The block word is the statement's name in lower case, as in "while" for WHILE.
        return kind.ToString().ToLowerInvariant();
    }

    private void OpenBlock(CrplCore.STATEMENT kind, int lineNumber) {
        Block b = new Block();
        b.kind = kind;
        // The index is taken before the command is added, so it is the position of that opening
        // command.
        b.index = commands.Count;
        b.lineNumber = lineNumber;
        blocks.Add(b);
        commands.Add(new CrplCore.Command(kind, lineNumber));
    }

    /// <summary>
    /// Called only with the innermost block, which the callers have just checked, so removing the
    /// last entry removes b.
    /// </summary>
    private void CloseLoop(Block b, int endIndex) {
        foreach (int exit in b.exits) {
            SetTarget(exit, endIndex);
        }
        blocks.RemoveAt(blocks.Count - 1);
    }

    private Block InnermostBlock() {
        if (blocks.Count == 0) {
            return null;
        }
        return blocks[blocks.Count - 1];
    }

    private Block InnermostLoop() {
        for (int i = blocks.Count - 1; i >= 0; i--) {
            if (blocks[i].kind == CrplCore.STATEMENT.WHILE || blocks[i].kind == CrplCore.STATEMENT.DO) {
                return blocks[i];
            }
        }
        return null;
    }

    private void SetTarget(int commandIndex, int target) {
        CrplCore.Command c = commands[commandIndex];
        // The command is rebuilt with the target as its int argument, keeping the same statement
        // and line. Any earlier argument is dropped; block commands are created without one.
        commands[commandIndex] = new CrplCore.Command(c.statement, target, c.lineNumber);
    }

    private bool Fail(int lineNumber, string text) {
        // Only the last failure is kept. Every caller returns at once, so the first error found is
        // the one reported.
        error = "at line " + lineNumber + ": " + text;
        return false;
    }

    /// <summary>
    /// Every statement by its lower-case name, except those the compiler writes itself: literals,
    /// variables with their names, functions, the block words and the markers the interpreter
    /// does not run.
    /// </summary>
    private static Dictionary<string, CrplCore.STATEMENT> Words() {
        if (words == null) {
            HashSet<CrplCore.STATEMENT> notWords = new HashSet<CrplCore.STATEMENT> {
                CrplCore.STATEMENT.PUSH,
                CrplCore.STATEMENT.READ, CrplCore.STATEMENT.WRITE, CrplCore.STATEMENT.EXISTS, CrplCore.STATEMENT.DELETE,
                CrplCore.STATEMENT.READGLOBAL, CrplCore.STATEMENT.WRITEGLOBAL, CrplCore.STATEMENT.EXISTSGLOBAL, CrplCore.STATEMENT.DELETEGLOBAL,
                CrplCore.STATEMENT.IF, CrplCore.STATEMENT.ELSE, CrplCore.STATEMENT.ENDIF,
                CrplCore.STATEMENT.WHILE, CrplCore.STATEMENT.REPEAT, CrplCore.STATEMENT.ENDWHILE,
                CrplCore.STATEMENT.DO, CrplCore.STATEMENT.LOOP, CrplCore.STATEMENT.BREAK,
                CrplCore.STATEMENT.ONCE, CrplCore.STATEMENT.ENDONCE,
                CrplCore.STATEMENT.CALL, CrplCore.STATEMENT.FUNC, CrplCore.STATEMENT.RETURN, CrplCore.STATEMENT.EOS,
                CrplCore.STATEMENT.OPENTRAN, CrplCore.STATEMENT.CLOSETRAN,
                CrplCore.STATEMENT.OPENBRACKET, CrplCore.STATEMENT.CLOSEBRACKET,
                CrplCore.STATEMENT.NULLCOMMAND
            };
            Dictionary<string, CrplCore.STATEMENT> table = new Dictionary<string, CrplCore.STATEMENT>();
            foreach (CrplCore.STATEMENT s in Enum.GetValues(typeof(CrplCore.STATEMENT))) {
                // Any STATEMENT value not listed above becomes a script word automatically, under
                // its enum name in lower case.
                if (!notWords.Contains(s)) {
                    table[s.ToString().ToLowerInvariant()] = s;
                }
            }
            words = table;
        }
        return words;
    }
}
