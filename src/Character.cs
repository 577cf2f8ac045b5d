/*
 * A crew character identified by rank, sex, enemy flag and person index, with value equality over
 * those four fields and NBT tag read and write. inUse is left out of both equality and
 * serialization; the Characters pool uses it to track which characters are handed out. Names come
 * from the 12-entry lists by person modulo 12.
 */
using NBT.Tags;


	public class Character
	{	
		public enum RANK {
			INTERN,
			ASSOCIATE,
			SUPERVISOR,
			MANAGER
		};

		public static string[] maleNames = { "DRAX", "HOLSTER", "MONTMERC", "XENO", "RAXON", "CONFEL", "DIVI", "DRUAC", "VARSEN", "QUERN", "RYLOS", "NOX" };
		public static string[] femaleNames = { "RARSH", "DAVIX", "LAURN", "DENRIZ", "PANO", "NARN", "SLES", "ORCIX", "SUWLER", "BARSHA", "IO", "JANLUS" };

		public RANK rank;
		public bool female;
		public bool enemy;
		public int person;
		public bool inUse;

		public Character() {
		}

		public Character( RANK rank, bool female, bool enemy, int person) {
			this.rank = rank;
			this.female = female;
			this.enemy = enemy;
			this.person = person;
		}

		public string GetRankString() {
			return rank.ToString ();
		}

		public string GetName() {
			if (female) {
				// person 14 gives index 2. A negative person gives a negative remainder, and the
				// lookup throws.
				return femaleNames[person % 12];
			} else {
				return maleNames[person % 12];
			}
		}

		public override bool Equals (object other)
		{
		return Equals (other as Character);
		}

		public virtual bool Equals (Character other)
		{
			// This uses the overloaded == operator, which tests null by reference and does not
			// recurse.
			if (other == (Character)null) {
				return false;
			}

			// Optimization for a common success case.
			if (object.ReferenceEquals(this, other)) 
			{
				return true;
			}
			return this.rank == other.rank && this.female == other.female
				&& this.enemy == other.enemy && this.person == other.person;
		}
		/// <summary>
		/// Keys r, f, e and p match WriteData; any nonzero byte reads as true.
		/// </summary>
		public void ReadData( Tag tag ) {
			rank = (RANK)(int)tag ["r"];
			female = (byte)tag ["f"] != 0;
			enemy = (byte)tag ["e"] != 0;
			person = (int)tag ["p"];
		}
		public TagCompound WriteData() {
			TagCompound compound = new TagCompound ();
			compound ["r"] = new TagInt ((int)rank);
			compound ["f"] = new TagByte (female ? (byte)1 : (byte)0);
			compound ["e"] = new TagByte (enemy ? (byte)1 : (byte)0);
			compound ["p"] = new TagInt (person);
			return compound;
		}

		/// <summary>
		/// Compares the same four fields as Equals, and two nulls are equal.
		/// </summary>
		public static bool operator == (Character item1, Character item2)
		{
		    if (object.ReferenceEquals(item1, item2))
		    {
		        return true;
		    }
		    if ((object)item1 == null || (object)item2 == null)
		    {
	        	return false;
	    	}
		    return item1.rank == item2.rank && item1.female == item2.female
		            && item1.enemy == item2.enemy && item1.person == item2.person;
		}
		
		public static bool operator != (Character item1, Character item2)
		{

		    return !(item1 == item2);
		}

	


	}
