/*
 * Drives the CRPL interpreter end to end. Each test turns name and code pairs into the mission's
 * script set, puts a core running one script on a fresh unit, ticks it, and reads back the core's
 * variables or the global heap. The helpers build on each other: LoadScripts, then Unit, then
 * GameUpdate ticks, and Run chains all three for a single script named test.prpl. xUnit makes a
 * new instance for each test, so the constructor's inactive GameSpace singleton and every unit are
 * created afresh and torn down by Dispose, which also clears GameSpace.instance.
 */
using System;
using System.Collections.Generic;
using NBT.Tags;
using UnityEngine;
using Xunit;

// CRPL scripts run through CrplCore as a unit runs them. The mission's scripts come from
// the saved "scripts" tag (play mode) through GameSpace.instance.scriptManager; a UnitManager adds
// a core for a script (AddCrplCore), its Start runs :awake (PreGameUpdate) and each of its
// GameUpdate calls ticks the core once.
public class CrplTests : IDisposable
{
    GameObject gsObj;
    /// <summary>
    /// Every unit that Unit makes is recorded here so that Dispose can destroy them all after the
    /// test.
    /// </summary>
    List<GameObject> units = new List<GameObject>();

    public CrplTests()
    {
        gsObj = new GameObject("GameSpace");
        gsObj.SetActive(false);     // keeps GameSpace.Awake (the whole mission set-up) from running
        // The instance is assigned by hand because the object is inactive. The scripts and the
        // global heap that the tests read hang on this object.
        GameSpace.instance = gsObj.AddComponent<GameSpace>();
        GameSpace.editMode = false;
        GameSpace.instance.scriptManager = new ScriptManager();
    }

    public void Dispose()
    {
        foreach (GameObject u in units)
            UnityEngine.Object.DestroyImmediate(u);
        UnityEngine.Object.DestroyImmediate(gsObj);
        // The static singleton is cleared so that no later test finds a destroyed GameSpace
        // through it.
        GameSpace.instance = null;
    }

    // The mission's saved scripts, compiled as the game does on load; returns the editor-pane text.
    string LoadScripts(params string[] nameAndCode)
    {
        TagCompound t = new TagCompound();
        // Arguments alternate name and code, so ("w.prpl", "9 ->*g", "r.prpl", "<-*g ->seen")
        // gives two string tags. An odd count makes nameAndCode[i + 1] throw
        // IndexOutOfRangeException.
        for (int i = 0; i < nameAndCode.Length; i += 2)
            t.Add(nameAndCode[i], new TagString(nameAndCode[i + 1]));
        // The tag is read as the saved "scripts" tag would be, and only after that are all the
        // scripts compiled.
        GameSpace.instance.scriptManager.ReadData(t);
        return GameSpace.instance.scriptManager.CompileAllScripts();
    }

    // A unit with one core running the script; Start runs the core's :awake.
    UnitManager Unit(string scriptName)
    {
        GameObject go = new GameObject("Unit");
        units.Add(go);
        UnitManager um = go.AddComponent<UnitManager>();
        um.AddCrplCore(scriptName);
        // Start is called directly because nothing else runs it here, and it runs the script's
        // :awake before the first tick.
        um.Start();
        return um;
    }

    // Loads the script, puts it on a unit and runs the given number of unit ticks.
    CrplCore Run(string code, int ticks = 1)
    {
        LoadScripts("test.prpl", code);
        UnitManager um = Unit("test.prpl");
        for (int i = 0; i < ticks; i++)
            um.GameUpdate();
        // Each unit made by Unit holds one core, so index 0 is the core whose heap the tests read.
        return um.GetCrplCores()[0];
    }

    static int Int(CrplCore core, string name) { return core.GetVar(name).GetInt(); }

    // --- arithmetic and stack words ---

    [Fact]
    public void ArithmeticTakesOperandsInPushOrder()
    {
        // Operands come off in push order: 7 2 sub is 7−2=5, 7 2 div is 3 (integer division drops
        // the .5), 7 3 mod is 1, and 2 3 mul 4 add is 6+4=10. Each ->name pops the top value into
        // a variable.
        CrplCore core = Run("7 2 sub ->d  7 2 div ->q  7 3 mod ->m  2 3 mul 4 add ->e");
        Assert.Equal(5, Int(core, "d"));
        Assert.Equal(3, Int(core, "q"));
        Assert.Equal(1, Int(core, "m"));
        Assert.Equal(10, Int(core, "e"));
    }

    [Fact]
    public void FloatLiteralMakesFloatArithmetic()
    {
        // One float operand makes the result a float: 7.0/2 is 3.5, where the all-integer case
        // above gives 3.
        CrplCore core = Run("7.0 2 div ->q");
        Assert.Equal(CrplCore.Data.TYPE.FLOAT, core.GetVar("q").GetType());
        Assert.Equal(3.5f, core.GetVar("q").GetFloat());
    }

    [Fact]
    public void StackWordsInAnyCaseReorderTheStack()
    {
        // 5 DUP add gives 10. 1 2 Swap leaves 1 on top, so ->top gets 1 and ->under gets 2. 1 2
        // pop drops the 2 and leaves 1. The stack is empty before the three 4s, so stacksize reads
        // 3.
        CrplCore core = Run(
            "5 DUP add ->dup      # words are case-insensitive\n" +
            "1 2 Swap ->top ->under\n" +
            "1 2 pop ->popped\n" +
            "4 4 4 stacksize ->size clearstack");
        Assert.Equal(10, Int(core, "dup"));
        Assert.Equal(1, Int(core, "top"));
        Assert.Equal(2, Int(core, "under"));
        Assert.Equal(1, Int(core, "popped"));
        Assert.Equal(3, Int(core, "size"));
    }

    // --- variables ---

    [Fact]
    public void LocalVariablesWriteReadExistAndDelete()
    {
        // While x exists, -?x pushes 1. --x deletes x, so the next -?x pushes 0. <-never reads a
        // variable that was never set as 0.
        CrplCore core = Run("3 ->x <-x 1 add ->y -?x ->had --x -?x ->has <-never ->zero");
        Assert.Equal(4, Int(core, "y"));
        Assert.Equal(1, Int(core, "had"));
        Assert.Equal(0, Int(core, "has"));
        Assert.Equal(0, Int(core, "zero"));
    }

    [Fact]
    public void VariablesPersistAcrossTicksWhileTheStackDoesNot()
    {
        // Over three ticks n goes 1, 2, 3 because variables stay. The 42 pushed at the end of each
        // tick is gone by the next tick, so stacksize reads 0.
        CrplCore core = Run("<-n 1 add ->n stacksize ->size 42", 3);
        Assert.Equal(3, Int(core, "n"));
        Assert.Equal(0, Int(core, "size"));
    }

    [Fact]
    public void GlobalVariablesAreSharedBetweenUnits()
    {
        // The starred names go to the global heap. The writer ticks before the reader, so the
        // reader's <-*g already sees 9.
        LoadScripts("w.prpl", "9 ->*g", "r.prpl", "<-*g ->seen");
        UnitManager writer = Unit("w.prpl");
        UnitManager reader = Unit("r.prpl");
        writer.GameUpdate();
        reader.GameUpdate();
        Assert.Equal(9, GameSpace.instance.globalHeap["g"].GetInt());
        Assert.Equal(9, Int(reader.GetCrplCores()[0], "seen"));
    }

    // --- functions ---

    [Fact]
    public void CallRunsTheFunctionAndReturnsAfterTheCall()
    {
        // @Twice reaches :twice with a different case, and 21 2 mul leaves 42. When the function's
        // text ends, control goes back to just after the call, so ->r and ->after both run.
        CrplCore core = Run("21 @Twice ->r 1 ->after\n:twice\n  2 mul");
        Assert.Equal(42, Int(core, "r"));
        Assert.Equal(1, Int(core, "after"));
    }

    [Fact]
    public void ReturnFromInsideALoopDropsThatLoopOnly()
    {
        // The outer do loop runs i=0,1. Each call loops from 0, and at i=3 it pushes 3 and
        // returns, so 99 is never pushed. n counting both outer passes shows that return popped
        // only the inner loop.
        CrplCore core = Run("2 0 do @find ->r <-n 1 add ->n loop\n:find\n  10 0 do i 3 eq if i return endif loop 99");
        Assert.Equal(3, Int(core, "r"));
        Assert.Equal(2, Int(core, "n"));    // the caller's loop kept its own frame
    }

    [Fact]
    public void AwakeRunsAtStartBeforeTheMainProgram()
    {
        LoadScripts("a.prpl", "1 ->main\n:awake\n  5 ->woke");
        UnitManager um = Unit("a.prpl");
        CrplCore core = um.GetCrplCores()[0];
        Assert.Equal(5, Int(core, "woke"));
        // Before any GameUpdate only :awake has run, so main has no value yet (NULL type). The
        // first tick then runs the main body.
        Assert.Equal(CrplCore.Data.TYPE.NULL, core.GetVar("main").GetType());
        um.GameUpdate();
        Assert.Equal(1, Int(core, "main"));
    }

    // --- blocks ---

    [Fact]
    public void IfRunsItsBranchElseTheOther()
    {
        CrplCore core = Run(
            "2 1 gt if 10 ->a else 20 ->a endif\n" +
            "1 2 gt if 30 ->b else 40 ->b endif\n" +
            "0 if 50 ->c endif");
        Assert.Equal(10, Int(core, "a"));
        Assert.Equal(40, Int(core, "b"));
        // 2>1 takes the if branch (a=10) and 1>2 takes the else branch (b=40). 0 counts as false,
        // so c is never created, not even with a value of 0.
        Assert.False(core.heap.ContainsKey("c"));
    }

    [Fact]
    public void WhileRepeatsUntilTheConditionIsFalse()
    {
        // Trace: the condition is checked with i = 0 through 4, and the body adds 1 each time. At
        // 5 the condition is false, and execution continues after endwhile.
        CrplCore core = Run("0 ->i while <-i 5 lt repeat <-i 1 add ->i endwhile 1 ->after");
        Assert.Equal(5, Int(core, "i"));
        Assert.Equal(1, Int(core, "after"));
    }

    [Fact]
    public void BreakLeavesTheInnermostLoop()
    {
        // while 1 never ends by itself. break at i=3 leaves the loop, and execution continues
        // after endwhile.
        CrplCore core = Run("0 ->i while 1 repeat <-i 1 add ->i <-i 3 eq if break endif endwhile 1 ->after");
        Assert.Equal(3, Int(core, "i"));
        Assert.Equal(1, Int(core, "after"));
    }

    [Fact]
    public void DoLoopCountsFromStartUpToTheLimit()
    {
        // The limit is pushed first and the start second. 5 1 do runs i = 1..4, with the limit
        // itself excluded, giving 0+1+2+3+4=10. For 3 3 do the start equals the limit.
        CrplCore core = Run("0 ->s 5 1 do <-s i add ->s loop 0 ->n 3 3 do 1 ->n loop");
        Assert.Equal(1 + 2 + 3 + 4, Int(core, "s"));
        Assert.Equal(0, Int(core, "n"));    // an empty range skips the body
    }

    [Fact]
    public void OnceRunsOnlyOnTheFirstTick()
    {
        // Of three ticks, the once body runs only in the first, so n is 1, while t counts every
        // tick.
        CrplCore core = Run("once <-n 1 add ->n endonce <-t 1 add ->t", 3);
        Assert.Equal(1, Int(core, "n"));
        Assert.Equal(3, Int(core, "t"));
    }

    // --- errors ---

    [Fact]
    public void UnclosedBlockFailsNamingTheLineWhereItOpened()
    {
        string message;
        List<CrplCore.Command> commands;
        Dictionary<string, int> funcTable;
        Dictionary<string, CrplCore.Data> inputVars;
        bool ok = new CrplCompiler().Compile("open.prpl", "1 ->a\n1 if\n  2 ->b\n", out message, out commands, out funcTable, out inputVars, false);
        Assert.False(ok);
        Assert.Contains("line 2", message);
        Assert.Contains("if", message);
    }

    [Fact]
    public void ImageScaleAndBondLengthWordsPopOnlyTheirArguments()
    {
        // No unit -1 and no bond -1: the image getters push a blank, the bond getter nothing.
        CrplCore core = Run(
            "7 -1 \"main\" getimagescalex pop ->x\n" +
            "8 -1 \"main\" getimagescaley pop ->y\n" +
            "9 -1 getbondlength ->gl\n" +
            "10 -1 2.5 setbondlength ->sl");
        // Each line pushes a sentinel (7, 8, 9, 10) before its call. The image getters pop -1 and
        // "main" and push a blank, which pop then removes. The bond words pop only their own
        // arguments. So each ->name still gets its sentinel.
        Assert.Equal(7, Int(core, "x"));
        Assert.Equal(8, Int(core, "y"));
        Assert.Equal(9, Int(core, "gl"));
        Assert.Equal(10, Int(core, "sl"));
    }

    [Fact]
    public void SavedScriptResumesAfterItsDelayWithTheStackInOrder()
    {
        // 1 delay suspends the core with 7 and 2 still on the stack, and WriteData captures it at
        // that point.
        CrplCore core = Run("7 2 1 delay sub ->d");
        TagCompound saved = core.WriteData();
        // This reuses the test.prpl script that Run already loaded. ReadData then puts the saved
        // state on the new unit's core.
        UnitManager um = Unit("test.prpl");
        CrplCore loaded = um.GetCrplCores()[0];
        loaded.ReadData(saved);
        um.GameUpdate();    // the delay's tick
        um.GameUpdate();
        // The second tick runs sub. The result is 7−2=5 only if the stack came back in its pushed
        // order; reversed, it would give −5.
        Assert.Equal(5, Int(loaded, "d"));
    }
}
