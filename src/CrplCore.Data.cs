/*
 * Backs a stack-based script interpreter by mapping script-supplied attribute numbers onto unit
 * fields, answering range queries over units and command modules, and defining Data, the tagged
 * value held by stack slots, variables and command arguments. The range queries push their answers
 * onto the interpreter's stack rather than returning them. Data converts between int, float,
 * string and list whenever it is read, so a caller can ask any value for any type. WriteData
 * snapshots interpreter state into an NBT compound: position, delays, timers, heap, input
 * variables, the three value stacks and the call stack. ReadData restores that state, calling
 * Compile between reading the input variables and reading the rest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class CrplCore
{
    #region commands

    /// <summary>
    /// Members are numbered from 0 in declaration order, so ISENEMY is 0 and THRUSTMULTIPLIER is
    /// 19. Inserting or reordering a member renumbers every member after it.
    /// </summary>
    private enum CONST_SHIP_ATTRIBUTES
    {
        ISENEMY,
        HULLSIZE,
        HULLBUILT,
        CMCOST,
        CMBUILTAMT,
        ISCONNECTEDTOENERGYMINE,
        ISDESTROYED,
        COORDX,
        COORDY,
        PIXELCOORDX,
        PIXELCOORDY,
        ROTATION,
        ROTATIONDEGREES,
        HASAMP,
        HULLWIDTH,
        HULLHEIGHT,
        ENERGY,
        ENERGYCAP,
        SETSHIPMODULESAMMO,
        THRUSTMULTIPLIER
    }

    /// <summary>
    /// Explicit values pin each signal type to a fixed number from 0 to 6, independent of
    /// declaration order.
    /// </summary>
    private enum CONST_SIGNALTYPES
    {
        SIGNAL_NONE = 0,
        SIGNAL_SINE = 1,
        SIGNAL_SQUARE = 2,
        SIGNAL_TRIANGLE = 3,
        SIGNAL_SAWTOOTH = 4,
        SIGNAL_RANDOM = 5,
        SIGNAL_CONSTANT = 6
    }

    /// <summary>
    /// SetAttribute converts a caller's int straight to this enum, so position is the number passed
    /// in: LATHETARGETS 0, ISENEMY 2, HEALTH 15, LATHEDAMAGEAMT 26. Inserting a member shifts the
    /// meaning of every later number.
    /// </summary>
    private enum CONST_UNIT_ATTRIBUTES
    {
        LATHETARGETS,
        CREATEENERGYSOURCEWHENDESTROYED,
        ISENEMY,
        GROWSTRUC,
        CREATEAMPGEMWHENDESTROYED,
        CREATEFOOTPRINT,
        MISSIONGOAL,
        TAKEMAPSPACE,
        ISBUILDING,
        ISDESTROYED,
        COORDX,
        COORDY,
        PIXELCOORDX,
        PIXELCOORDY,
        RECEIVESPACKETS,
        HEALTH,
        MAXHEALTH,
        ENERGY,
        MAXENERGY,
        HASHEALTHBAR,
        HASENERGYBAR,
        ENERGYPACKDELAY,
        PARTICLESDAMAGE,
        SHIPHULLDAMAGES,
        MIREDAMAGES,
        MIREDAMAGEAMT,
        LATHEDAMAGEAMT
    }

    /// <summary>
    /// Writes one attribute of the unit with the given UID, reading d as whatever type that
    /// attribute needs. An unknown UID returns without touching anything. Any number that matches
    /// no case also changes nothing.
    /// </summary>
    private void SetAttribute(int unitUID, int attrInt, Data d)
    {
        UnitManager u = UnitManager.GetUnitByUID(unitUID);
        if(u == null)
            return;
        CONST_UNIT_ATTRIBUTES attribute;
        try
        {
            // Enum.ToObject accepts integers outside the declared members without throwing. A
            // value such as 99 therefore becomes an unnamed enum value that matches no case and is
            // ignored. The catch only logs and returns when the conversion itself fails.
            attribute = (CONST_UNIT_ATTRIBUTES)Enum.ToObject(typeof(CONST_UNIT_ATTRIBUTES), attrInt);
        }
        catch(Exception e)
        {
            Debug.Log(e.StackTrace);
            return;
        }
        switch(attribute)
        {
        case CONST_UNIT_ATTRIBUTES.LATHETARGETS:
            // Flag attributes read d as an int: 0 clears the flag and any other value sets it. A
            // FLOAT 0.7 truncates to 0 in GetInt and so clears the flag.
            u.latheCanTarget = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.CREATEENERGYSOURCEWHENDESTROYED:
            u.createEnergySourceWhenDestroyed = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.CREATEAMPGEMWHENDESTROYED:
            u.createAmpGemWhenDestroyed = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.ISENEMY:
            u.enemy = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.GROWSTRUC:
            u.growStruc = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.CREATEFOOTPRINT:
            u.createFootprint = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.MISSIONGOAL:
            u.isGoal = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.TAKEMAPSPACE:
            u.createFootprint = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.ISBUILDING:
            u.isBuilding = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.COORDX:
            int x = d.GetInt();
            // Turns a cell index into the pixel coordinate of that cell's centre: cell 3 becomes 3
            // * GRID_SIZE + GRID_SIZEHALF.
            u.coordX = x * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
            break;
        case CONST_UNIT_ATTRIBUTES.COORDY:
            int y = d.GetInt();
            u.coordY = y * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
            break;
        case CONST_UNIT_ATTRIBUTES.PIXELCOORDX:
            float px = d.GetFloat();
            // Pixel coordinates are stored exactly as given, with no snapping to a cell.
            u.coordX = px;
            break;
        case CONST_UNIT_ATTRIBUTES.PIXELCOORDY:
            float py = d.GetFloat();
            u.coordY = py;
            break;
        case CONST_UNIT_ATTRIBUTES.RECEIVESPACKETS:
            // Only a CommonUnit carries receivesPackets. For any other unit, d is not read and
            // nothing changes.
            if(u is CommonUnit)
                (u as CommonUnit).receivesPackets = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.HEALTH:
            float health = d.GetFloat();
            // Negative health clamps to 0, so -5 is stored as 0. Health is not capped at
            // maxHealth. Reaching exactly 0 destroys the unit only when destroyOnZeroHealth is
            // set.
            if(health < 0)
                health = 0;
            u.health = health;
            if(health == 0 && u.destroyOnZeroHealth)
                u.DestroyUnit(false);
            break;
        case CONST_UNIT_ATTRIBUTES.MAXHEALTH:
            float maxHealth = d.GetFloat();
            // Negative maximums clamp to 0, the same way health does.
            if(maxHealth < 0)
                maxHealth = 0;
            u.maxHealth = maxHealth;
            break;
        case CONST_UNIT_ATTRIBUTES.ENERGY:
            float energy = d.GetFloat();
            // Stored energy is clamped below at 0 but not capped at MAX_ENERGY.
            if(energy < 0)
                energy = 0;
            u.energyStore = energy;
            break;
        case CONST_UNIT_ATTRIBUTES.MAXENERGY:
            float maxEnergy = d.GetFloat();
            if(maxEnergy < 0)
                maxEnergy = 0;
            u.MAX_ENERGY = maxEnergy;
            break;
        case CONST_UNIT_ATTRIBUTES.HASHEALTHBAR:
            u.ShowHealthBar(d.GetInt() != 0);
            break;
        case CONST_UNIT_ATTRIBUTES.HASENERGYBAR:
            u.ShowEnergyBar(d.GetInt() != 0);
            break;
        case CONST_UNIT_ATTRIBUTES.ENERGYPACKDELAY:
            // Units without a packReceiver ignore this. Otherwise the int is stored directly as
            // the receiver's request rate.
            if(u.packReceiver != null)
                u.packReceiver.energyStorePackRequestRate = d.GetInt();
            break;
        case CONST_UNIT_ATTRIBUTES.PARTICLESDAMAGE:
            u.particlesDamage = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.SHIPHULLDAMAGES:
            // The sense is inverted. A non-zero value lets ship hulls damage the unit, so
            // ignoreShipParticleCollisions becomes false. Passing 0 sets it to true.
            u.ignoreShipParticleCollisions = d.GetInt() == 0;
            break;
        case CONST_UNIT_ATTRIBUTES.MIREDAMAGES:
            u.mireDamage = d.GetInt() != 0;
            break;
        case CONST_UNIT_ATTRIBUTES.MIREDAMAGEAMT:
            // Damage amounts are taken as floats with no clamping, so negative values are stored
            // as they are.
            u.MIRE_DAMAGE_AMT = d.GetFloat();
            break;
        case CONST_UNIT_ATTRIBUTES.LATHEDAMAGEAMT:
            u.LATHE_DAMAGE_AMT = d.GetFloat();
            break;
        }
    }

    /// <summary>
    /// Pushes one LIST Data holding the UID of every live unit within range of the game-space cell
    /// (gsx, gsy). An empty list is still pushed when nothing matches. With square true the test is
    /// a box, |dx| &lt;= range and |dy| &lt;= range; otherwise it is Euclidean distance. From (0,0)
    /// with range 2, a unit at (2,2) passes the box test but fails the circle, since sqrt(8) ≈
    /// 2.83.
    /// </summary>
    private void GetAllUnitsInRange(int gsx, int gsy, float range, bool square)
    {
        List<Data> listData = new List<Data>();
        foreach(UnitManager u in GameSpace.instance.units)
        {
            // Null slots and units flagged dead are skipped, so they never appear in the result.
            if(u != null && !u.dead)
            {
                int dx = gsx - u.gameSpaceX;
                int dy = gsy - u.gameSpaceY;
                if(square)
                {
                    if(Mathf.Abs(dx) <= range && Mathf.Abs(dy) <= range)
                        listData.Add(new Data(u.UID));
                }
                else if(Mathf.Sqrt(dx * dx + dy * dy) <= range)
                    listData.Add(new Data(u.UID));
            }
        }
        stack.Push(new Data(listData));
    }

    /// <summary>
    /// Works like GetAllUnitsInRange but over command modules, using their cellX/cellY. The pushed
    /// list holds module UIDs.
    /// </summary>
    private void GetAllShipsInRange(int gsx, int gsy, float range, bool square)
    {
        List<Data> listData = new List<Data>();
        foreach(CommandModule c in GameSpace.instance.commandModules)
        {
            if(c != null && !c.dead)
            {
                int dx = gsx - c.cellX;
                int dy = gsy - c.cellY;
                if(square)
                {
                    if(Mathf.Abs(dx) <= range && Mathf.Abs(dy) <= range)
                        listData.Add(new Data(c.UID));
                }
                else if(dx * dx + dy * dy <= range * range)
                    listData.Add(new Data(c.UID));
            }
        }
        stack.Push(new Data(listData));
    }

    /// <summary>
    /// Pushes a single INT: the UID of the closest live command module that passes the same range
    /// test as GetAllShipsInRange, or -1 if none passes. In box mode, candidates inside the box are
    /// still ranked by Euclidean distance. Because the comparison is strict, a tie keeps the module
    /// met first. With range 3 from (0,0), modules at (1,0) and (0,2) have squared distances 1 and
    /// 4, so (1,0) wins.
    /// </summary>
    private void GetNearestShipInRange(int gsx, int gsy, float range, bool square)
    {
        List<Data> listData = new List<Data>();
        int lowestDist = int.MaxValue;
        int uid = -1;
        foreach(CommandModule c in GameSpace.instance.commandModules)
        {
            if(c != null && !c.dead)
            {
                int dx = gsx - c.cellX;
                int dy = gsy - c.cellY;
                // Squared distance in cells; ranking by it gives the same order as true distance.
                int d = dx * dx + dy * dy;
                if(square)
                {
                    if(Mathf.Abs(dx) <= range && Mathf.Abs(dy) <= range && d < lowestDist)
                    {
                        lowestDist = d;
                        uid = c.UID;
                    }
                }
                else if(d <= range * range && d < lowestDist)
                {
                    lowestDist = d;
                    uid = c.UID;
                }
            }
        }
        stack.Push(new Data(uid));
    }

    /// <summary>
    /// Collects the base unit of each active core whose variable varname matches d under
    /// Data.Equals. The comparison uses the variable's own type, so an INT variable 3 matches a
    /// FLOAT 3.7 because GetInt truncates 3.7 to 3. Cores without a baseUnit are skipped, and the
    /// HashSet drops duplicate holders.
    /// </summary>
    private HashSet<ICoreHolder> GetCrplCoreHoldersWithVar(string varname, Data d)
    {
        HashSet<ICoreHolder> hs = new HashSet<ICoreHolder>();
        foreach(CrplCore c in GameSpace.instance.activeCrplCores)
        {
            if(c.baseUnit != null && c.GetVar(varname).Equals(d))
                hs.Add(c.baseUnit);
        }

        return hs;
    }

    #endregion

    /// <summary>
    /// One compiled instruction: the statement, its literal argument wrapped as Data, and the line
    /// number carried with it. The argument is NULL when the statement takes none.
    /// </summary>
    public struct Command
    {
        public STATEMENT statement;
        public Data data;
        public int lineNumber;

        public Command(STATEMENT statement, int lineNumber)
        {
            this.statement = statement;
            this.data = new Data();
            this.lineNumber = lineNumber;
        }

        public Command(STATEMENT statement, int arg, int lineNumber)
        {
            this.statement = statement;
            this.data = new Data(arg);
            this.lineNumber = lineNumber;
        }

        public Command(STATEMENT statement, float arg, int lineNumber)
        {
            this.statement = statement;
            this.data = new Data(arg);
            this.lineNumber = lineNumber;
        }

        public Command(STATEMENT statement, string arg, int lineNumber)
        {
            this.statement = statement;
            this.data = new Data(arg);
            this.lineNumber = lineNumber;
        }
    }

    /// <summary>
    /// A tagged value in which type names the one payload field that is meaningful; each
    /// constructor zeroes the other fields. Getters never fail on a mismatched type; they convert,
    /// so script code can mix types freely.
    /// </summary>
    public class Data
    {
        public enum TYPE
        {
            NULL,
            INT,
            FLOAT,
            STRING,
            LIST
        }

        /// <summary>
        /// Set only by the constructors and Deserialize. Writing a public payload field directly
        /// does not change it, so the getters go on reading whichever field type names.
        /// </summary>
        private TYPE type;
        public int int_val;
        public float float_val;
        public string string_val;
        public List<Data> list_val;

        public Data()
        {
            int_val = 0;
            float_val = 0;
            string_val = null;
            list_val = null;
            type = TYPE.NULL;
        }

        public Data(int val)
        {
            int_val = val;
            float_val = 0;
            string_val = null;
            list_val = null;
            type = TYPE.INT;
        }

        public Data(float val)
        {
            float_val = val;
            int_val = 0;
            string_val = null;
            list_val = null;
            type = TYPE.FLOAT;
        }

        public Data(string val)
        {
            string_val = val;
            float_val = 0;
            int_val = 0;
            list_val = null;
            type = TYPE.STRING;
        }

        public Data(List<Data> val)
        {
            int_val = 0;
            float_val = 0;
            string_val = null;
            list_val = val;
            type = TYPE.LIST;
        }

        /// <summary>
        /// Converts d to this value's type before comparing, so the result can depend on direction.
        /// INT 3 equals FLOAT 3.5, since 3.5 truncates to 3, but FLOAT 3.5 does not equal INT 3.
        /// Lists compare length, then elements recursively in order. d must not be null.
        /// </summary>
        public bool Equals(Data d)
        {
            if(type == TYPE.INT)
            {
                return d.GetInt() == GetInt();
            }
            if(type == TYPE.FLOAT)
            {
                return d.GetFloat() == GetFloat();
            }
            if(type == TYPE.STRING)
            {
                return d.GetString() == GetString();
            }
            if(type == TYPE.LIST)
            {
                List<Data> list = GetList();
                List<Data> dList = d.GetList();
                if(list.Count != dList.Count)
                    return false;
                for(int i = 0; i < list.Count; i++)
                {
                    if(!list[i].Equals(dList[i]))
                        return false;
                }
                return true;
            }
            // This point is reached only when this value is NULL, and it then matches only another
            // NULL.
            return d.GetType() == TYPE.NULL;
        }

        /// <summary>
        /// Hides object.GetType, returning the Data tag instead of the runtime type; Equals above
        /// relies on it.
        /// </summary>
        public TYPE GetType()
        {
            return type;
        }

        public int GetInt()
        {
            if(type == TYPE.INT)
            {
                return int_val;
            }
            else if(type == TYPE.FLOAT)
            {
                // The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
                return (int)float_val;
            }
            else if(type == TYPE.STRING)
            {
                int i;
                // A failed parse leaves 0. Both "abc" and "2.5" read as 0, because int.TryParse
                // rejects a decimal point.
                int.TryParse(string_val, out i);
                return i;
            }
            else if(type == TYPE.LIST)
            {
                if(list_val == null)
                    return 0;
                // A list reads as its element count, so [a,b,c] gives 3.
                return list_val.Count;
            }
            return 0;
        }

        public float GetFloat()
        {
            if(type == TYPE.INT)
            {
                return (float)int_val;
            }
            else if(type == TYPE.FLOAT)
            {
                return float_val;
            }
            else if(type == TYPE.STRING)
            {
                float f;
                // Unparseable text yields 0f. Parsing follows the current culture's number format.
                float.TryParse(string_val, out f);
                return f;
            }
            else if(type == TYPE.LIST)
            {
                if(list_val == null)
                    return 0f;
                return (float)list_val.Count;
            }
            return 0f;
        }

        public string GetString()
        {
            if(type == TYPE.INT)
            {
                return int_val.ToString();
            }
            else if(type == TYPE.FLOAT)
            {
                return float_val.ToString();
            }
            else if(type == TYPE.STRING)
            {
                // A STRING holding null reads as the empty string, so callers never receive null.
                return  string_val == null ? string.Empty : string_val;
            }
            else if(type == TYPE.LIST)
            {
                if(list_val == null)
                    return string.Empty;
                // Builds a comma-separated rendering, recursing into nested lists, with strings
                // left unquoted. INT 1, STRING a and a nested list holding 2 render as [1,a,[2]].
                string ret = "[";
                for(int i = 0; i < list_val.Count; i++)
                {
                    ret += list_val[i].GetString();
                    if(i < list_val.Count - 1)
                        ret += ",";
                }
                ret += "]";
                return ret;
            }
            return string.Empty;
        }

        /// <summary>
        /// For a LIST, this returns the very instance held, so changes to it change this value.
        /// Every other type gets a fresh empty list, so adding to that list has no effect here.
        /// </summary>
        public List<Data> GetList()
        {
            if(type == TYPE.INT)
            {
                return new List<Data>();
            }
            else if(type == TYPE.FLOAT)
            {
                return new List<Data>();
            }
            else if(type == TYPE.STRING)
            {
                return new List<Data>();
            }
            else if(type == TYPE.LIST)
            {
                return list_val;
            }
            return new List<Data>();
        }

        /// <summary>
        /// Maps each type to an NBT tag: INT to TagInt, FLOAT to TagFloat, STRING to TagString, and
        /// LIST to a TagCompound of its serialized elements. NULL becomes TagByte 0, which
        /// Deserialize reads back as NULL.
        /// </summary>
        public NBT.Tags.Tag Serialize()
        {
            if(type == TYPE.INT)
            {
                return new NBT.Tags.TagInt(int_val);
            }
            else if(type == TYPE.FLOAT)
            {
                return new NBT.Tags.TagFloat(float_val);
            }
            else if(type == TYPE.STRING)
            {
                return new NBT.Tags.TagString(string_val);
            }
            else if(type == TYPE.LIST)
            {
                NBT.Tags.TagCompound c = new NBT.Tags.TagCompound();
                int i = 0;
                foreach(Data d in list_val)
                {
                    // Keys are the element indexes "0", "1", …, one per element.
                    c.Add(i.ToString(), d.Serialize());
                    i++;
                }
                return c;
            }
            return new NBT.Tags.TagByte(0);
        }

        /// <summary>
        /// Reverses Serialize, overwriting this value in place. A tag of any other type leaves the
        /// value unchanged. A compound's entries become list elements in the order the compound
        /// enumerates them; key names are not read.
        /// </summary>
        public void Deserialize(NBT.Tags.Tag t)
        {
            Type tType = t.getType();
            if(tType == typeof(NBT.Tags.TagByte))
            {
                type = TYPE.NULL;
                int_val = 0;
                float_val = 0;
                string_val = null;
                list_val = null;
            }
            else if(tType == typeof(NBT.Tags.TagInt))
            {
                type = TYPE.INT;
                int_val = (int)t;
                float_val = 0;
                string_val = null;
                list_val = null;
            }
            else if(tType == typeof(NBT.Tags.TagFloat))
            {
                type = TYPE.FLOAT;
                int_val = 0;
                float_val = (float)t;
                string_val = null;
                list_val = null;
            }
            else if(tType == typeof(NBT.Tags.TagString))
            {
                type = TYPE.STRING;
                int_val = 0;
                float_val = 0;
                string_val = (string)t;
                list_val = null;
            }
            else if(tType == typeof(NBT.Tags.TagCompound))
            {
                type = TYPE.LIST;
                int_val = 0;
                float_val = 0;
                string_val = null;
                List<Data> tmp = new List<Data>();
                foreach(KeyValuePair<string, NBT.Tags.Tag> v in t as NBT.Tags.TagCompound)
                {
                    Data d = new Data();
                    d.Deserialize(v.Value);
                    tmp.Add(d);
                }
                list_val = tmp;
            }
        }
    }

    #region save/load

    /// <summary>
    /// Saves under short keys that ReadData reads back, so both methods must change together.
    /// Variables named in notPersist are left out of the heap and input-variable sections, while
    /// the notPersist set itself is saved.
    /// </summary>
    public virtual NBT.Tags.TagCompound WriteData()
    {
        NBT.Tags.TagCompound c = new NBT.Tags.TagCompound();
        c["s"] = new NBT.Tags.TagString(scriptName);
        c["cci"] = new NBT.Tags.TagInt(currentCommandIndex);
        c["d"] = new NBT.Tags.TagInt(delay);
        c["cd"] = new NBT.Tags.TagInt(currentDelayCount);
        c["uc"] = new NBT.Tags.TagInt(updateCount);
        c["t"] = new NBT.Tags.TagIntArray(timers);
        c["oa"] = new NBT.Tags.TagIntArray(onceArray);
        c["rS"] = new NBT.Tags.TagDouble(signalGeneratorRandSeed);
        // Copies the notPersist set into an array because TagStringArray takes an array.
        string[] notP = new string[notPersist.Count];
        int iNotP = 0;
        foreach(string s in notPersist)
        {
            notP[iNotP] = s;
            iNotP++;
        }
        c["notp"] = new NBT.Tags.TagStringArray(notP);
        NBT.Tags.TagCompound heapTags = new NBT.Tags.TagCompound();
        foreach(KeyValuePair<string, Data> p in heap)
        {
            if(!notPersist.Contains(p.Key))
                heapTags.Add(p.Key, p.Value.Serialize());
        }
        c["hd"] = heapTags;
        NBT.Tags.TagCompound setInputTags = new NBT.Tags.TagCompound();
        foreach(KeyValuePair<string, Data> p in setInputVars)
        {
            if(!notPersist.Contains(p.Key))
                setInputTags.Add(p.Key, p.Value.Serialize());
        }
        c["siv"] = setInputTags;
        NBT.Tags.TagCompound stackTags = new NBT.Tags.TagCompound();
        Data[] arr = stack.ToArray();
        for(int i = 0; i < arr.Length; i++)
        {
            stackTags.Add(i.ToString(), arr[i].Serialize());
        }
        c["sd"] = stackTags;
        NBT.Tags.TagCompound loopTags = new NBT.Tags.TagCompound();
        arr = loopStack.ToArray();
        for(int i = 0; i < arr.Length; i++)
        {
            loopTags.Add(i.ToString(), arr[i].Serialize());
        }
        c["lsd"] = loopTags;
        NBT.Tags.TagCompound whileTags = new NBT.Tags.TagCompound();
        arr = whileStack.ToArray();
        for(int i = 0; i < arr.Length; i++)
        {
            whileTags.Add(i.ToString(), arr[i].Serialize());
        }
        c["wsd"] = whileTags;

        // The call stack is saved top-first as well, and ReadData pushes it back from the end to
        // keep the same order.
        c["cas"] = new NBT.Tags.TagIntArray(callStack.ToArray());

        return c;
    }

    /// <summary>
    /// Restores in a fixed order: script name and input variables, then Compile(), then execution
    /// state. The saved position, timers, once flags and heap are therefore assigned after
    /// compilation.
    /// </summary>
    public virtual void ReadData(NBT.Tags.Tag tag)
    {
        scriptName = (string)tag["s"];
        NBT.Tags.TagCompound setInputTags = (NBT.Tags.TagCompound)tag["siv"];
        foreach(KeyValuePair<string, NBT.Tags.Tag> s in setInputTags)
        {
            Data d = new Data();
            d.Deserialize(s.Value);
            setInputVars[s.Key] = d;
        }
        Compile();
        // The seed is optional; a save without "rS" keeps the seed the core already has.
        if(((NBT.Tags.TagCompound)tag).Contains("rS"))
            signalGeneratorRandSeed = (double)tag["rS"];
        currentCommandIndex = (int)tag["cci"];
        delay = (int)tag["d"];
        currentDelayCount = (int)tag["cd"];
        updateCount = (int)tag["uc"];
        timers = (int[])tag["t"];
        int[] onceArrayTags = (int[])tag["oa"];
        // The saved once flags are used only when their length matches the freshly compiled array.
        // Otherwise the compiled array is kept and the mismatch is logged.
        if(onceArrayTags.Length == onceArray.Length)
            onceArray = onceArrayTags;
        else
            Debug.Log("Loaded onceArray doesn't match compiled source. Resetting: " + onceArrayTags.Length + " " + onceArray.Length);
        string[] notPersistTags = (string[])tag["notp"];
        // Names are added to the existing set without clearing it first.
        foreach(string s in notPersistTags)
        {
            notPersist.Add(s);
        }
        NBT.Tags.TagCompound heapTags = (NBT.Tags.TagCompound)tag["hd"];
        foreach(KeyValuePair<string, NBT.Tags.Tag> t in heapTags)
        {
            Data d = new Data();
            d.Deserialize(t.Value);
            // Entries are assigned by key, so heap variables absent from the save keep their
            // current values.
            heap[t.Key] = d;
        }
        RestoreStack(stack, tag["sd"]);
        RestoreStack(loopStack, tag["lsd"]);
        RestoreStack(whileStack, tag["wsd"]);
        callStack.Clear();
        int[] callStackTags = (int[])tag["cas"];
        // Saved top-first, so pushing from the end rebuilds the order. A save of [5,2] pushes 2
        // then 5, leaving 5 on top.
        for(int i = callStackTags.Length - 1; i >= 0; i--)
        {
            callStack.Push(callStackTags[i]);
        }
    }

    // The saved entries are top-first (Stack.ToArray), so they are pushed from the last one back.
    private static void RestoreStack(Stack<Data> target, NBT.Tags.Tag tags)
    {
        target.Clear();
        List<Data> saved = new List<Data>();
        foreach(KeyValuePair<string, NBT.Tags.Tag> s in (NBT.Tags.TagCompound)tags)
        {
            Data d = new Data();
            d.Deserialize(s.Value);
            saved.Add(d);
        }
        for(int i = saved.Count - 1; i >= 0; i--)
            target.Push(saved[i]);
    }

    #endregion

}
