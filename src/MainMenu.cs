/*
 * Drives the main menu scene. Awake applies the monitor and quality preferences, logs display and
 * hardware details, caps the frame rate, and creates an AudioController when none is found by that
 * name. Start then loads GameSettings, clamps and applies the UI scale, sets the default game
 * space size, sets the volumes and starts the menu music. The Show* methods toggle which panels
 * and canvases are active, usually hiding the main menu panel while a sub-screen is open, and
 * OnEnable uses the static categoryScreenToShow to reopen one screen. Private helpers build an
 * HTML reference page from PRPL doc text files and write mission conversations into a
 * StringBuilder, and file browser callbacks pass a chosen path to the game loader or the corporate
 * name panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System.Text;
using SkywardRay.FileBrowser;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using static GameSpace;
using NBT.Tags;
using NBT;

public class MainMenu : MonoBehaviour {
	public GameObject fileBrowserPanelPrefab;
	public GameObject creditsPanelPrefab;
	public Camera camera;
	public Camera perspectiveCamera;
	public GameObject canvas;
	public GameObject backgroundCanvas;
	public GameObject perspectiveCanvas;
	public GameObject perspectiveOverlayCanvas;
	public GameObject audioControllerRef;
	public GameObject mainMenuGameObject;
	public GameObject menuGameObject;
    public GameObject creditsGameObject;
    public GameObject howToGameObject;
    public GameObject missionsGameObject;
    public GameObject inceptionGameObject;
    public GameObject missionMakerGameObject;
	public GameObject missionHeapGameObject;
    public GameObject gridMissionHeapGameObject;
    public GameObject exchangeFilters;
	public GameObject editorGameObject;
	public GameObject shipEditorGameObject;
    public GameObject achievementsGameObject;
    public GameObject corporateNameGameObject;
    public GameObject demoSign;
	public Text versionText;

	public MenuManager menuManager;
	public GameObject graphicsMenuButton;
	public GameObject soundMenuButton;
	public GameObject miscMenuButton;
    public Sprite demoLockCoverImage;
    public Canvas[] canvases;
    
    /// <summary>
    /// A one-shot request: OnEnable opens the matching screen and then resets this to null, so the
    /// request is used at most once per enable.
    /// </summary>
    public static CATEGORY? categoryScreenToShow = null;

    /// <summary>
    /// Shown in versionText and logged in Awake; Start also compares it against "Beta 19" to decide
    /// whether ConvertOldFiles runs.
    /// </summary>
    public static string VERSION = "1.0";

	private GameObject creditsPanel;
	private SkywardFileBrowser fileBrowser;

	private float backgroundShift0 = 0.0f;
	private float backgroundShift1 = 3.0f;
	private float backgroundShift2 = 6.0f;
	private float backgroundShift3 = 9.0f;
	private float backgroundShift4 = 12.0f;
	private float backgroundShift5 = 15.0f;
	private float backgroundShift6 = 18.0f;
	private float backgroundShift7 = 21.0f;
	private float backgroundShift8 = 24.0f;
	private float backgroundShift9 = 27.0f;
	private float backgroundShift10 = 30.0f;
	private float backgroundShift11 = 33.0f;
    
    public static WindowUtil windowUtil = new WindowUtil();

	void Awake() {
        FileManager.RefreshPlayerPrefs();
        
        // The setting is treated as 1-based here: a displayNumber of 2 stores monitor index 1, and
        // a value of 0 or less leaves the stored preference untouched.
        if ( GameSettings.displayNumber > 0 ) {
            PlayerPrefs.SetInt( "UnitySelectMonitor", GameSettings.displayNumber - 1 );
        }

        // Tell what the display sizes are
        var disps = Display.displays;
        for ( int i = 0; i < disps.Length; i++ ) {
            var disp = disps[ i ];
            Debug.Log( "Display: " + i + " [" + disp.systemWidth + "x" + disp.systemHeight + "] [" + disp.renderingWidth + "x" + disp.renderingHeight + "]" );
        }

        versionText.text = VERSION;
        Debug.Log( "Game Version: " + VERSION );

        // Picks the quality level whose name is exactly "Good". If no level has that name, the
        // current level stays, and the true argument lets the change include its expensive
        // adjustments.
        string[] names = QualitySettings.names;
        for ( int i = 0; i < names.Length; i++ ) {
            if ( names[ i ] == "Good" ) {
                QualitySettings.SetQualityLevel( i, true );
                break;
            }
        }
        int qualityLevel = QualitySettings.GetQualityLevel();
        // The name lookup is guarded, so an index outside names only falls back to logging the
        // bare number.
        try {
            Debug.Log( "Quality Level: " + qualityLevel + " " + names[ qualityLevel ] );
        } catch ( System.Exception ) {
            Debug.Log( "Error determining quality level. " + qualityLevel );
        }
        var sb = new System.Text.StringBuilder();
        sb.Append( SystemInfo.deviceModel + " " + SystemInfo.deviceType + "\n" );
        sb.Append( SystemInfo.graphicsDeviceName + " " + SystemInfo.graphicsDeviceVendor + " " + SystemInfo.graphicsDeviceVersion + " Graphics Memory:" + SystemInfo.graphicsMemorySize + "\n" );
        sb.Append( SystemInfo.operatingSystem );
        Debug.Log( sb.ToString() );

        // vSync is switched off because Unity ignores targetFrameRate while vSyncCount is nonzero.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;


        // add the AudioController
        if ( !GameObject.Find( "AudioController" ) ) {
			Debug.Log("Created AudioController");
      		GameObject audioController = Instantiate(audioControllerRef) as GameObject;
        	audioController.name = "AudioController";
        }

        demoSign.SetActive( true );
        TextureCache.ClearCache();
    }

    /// <summary>
    /// The category checks exclude one another, so at most one screen opens. NONE or any unlisted
    /// category opens nothing, but the request is still cleared.
    /// </summary>
    void OnEnable() {
        if ( categoryScreenToShow != null ) {
            if ( categoryScreenToShow == CATEGORY.STORY ) {
                ShowMissions( true );
            }
            if ( categoryScreenToShow == CATEGORY.INCEPTION ) {
                ShowInception( true );
            }
            if ( categoryScreenToShow == CATEGORY.SIMULACRUM ) {
                ShowMissionMaker( true );
            }
            if ( categoryScreenToShow == CATEGORY.HEAP ) {
                ShowMissionHeap( true );
            }
            if ( categoryScreenToShow == CATEGORY.EDITOR ) {
                ShowEditor( true );
            }
            categoryScreenToShow = null;
        }
    }

    /// <summary>
    /// Every entry in canvases must carry a CanvasScaler, otherwise GetComponent returns null and
    /// the assignment throws.
    /// </summary>
    public void OnUIScaleChanged( float scale ) {
        foreach ( var canvas in canvases ) {
            canvas.GetComponent<CanvasScaler>().scaleFactor = scale;
        }
    }

    void Start () {
        GameSettings.Read();
        // A scale of exactly 1.0 skips the canvases and leaves their scaleFactor as set in the
        // scene. Other values are clamped to [0.5, 2.0], and the settings are written back only
        // when clamping changed them; for example, 3.0 becomes 2.0 and is saved.
        if ( GameSettings.uiscale != 1.0f ) {
            if ( GameSettings.uiscale < 0.5f ) {
                GameSettings.uiscale = 0.5f;
                GameSettings.Write();
            }
            if ( GameSettings.uiscale > 2.0f ) {
                GameSettings.uiscale = 2.0f;
                GameSettings.Write();
            }
            foreach ( var canvas in canvases ) {
                canvas.GetComponent<CanvasScaler>().scaleFactor = GameSettings.uiscale;
            }
        }

        // Size 3 selects the 1360x800 game space.
        SetGameSize( 3 );
        SoundManager.SetMusicVolume( GameSettings.musicVolume );
        SoundManager.SetGlobalVolume( GameSettings.globalVolume );

        AudioController.PlayMusic( "MainMenu-FearNoParticle" );


        // once is static, so the file conversion runs at most once per process even if this menu's
        // Start runs again after a scene reload.
        if ( !once ) {
            once = true;
            if ( VERSION == "Beta 19" ) {
                ConvertOldFiles();
            }
        }
    }

    /// <summary>
    /// Renames legacy files in place. Ship files with the .spf1 extension and mission files with no
    /// extension get a .dat name, and their base names are kept. File.Move throws if a file with
    /// the target name already exists.
    /// </summary>
    private void ConvertOldFiles() {
        // conver from eisenshipfiles to la data format
        string[] sfiles = Directory.GetFiles( FileManager.GetShipsDir(), "*.spf1" );
        foreach ( string sfile in sfiles ) {
            string sh = Path.GetFileNameWithoutExtension( sfile ) + ".dat";
            Debug.Log( "Converting: " + sfile + " to " + FileManager.GetShipsDir() + sh );
            File.Move( sfile, FileManager.GetShipsDir() + sh );
        }
        // convert missions
        string[] mfiles = Directory.GetFiles( FileManager.GetMissionInventoryDir() );
        foreach ( string mfile in mfiles ) {
            string ext = Path.GetExtension( mfile );
            if ( ext == string.Empty ) {
                string sh = Path.GetFileNameWithoutExtension( mfile ) + ".dat";
                Debug.Log( "Converting: " + mfile + " to " + FileManager.GetMissionInventoryDir() + sh );
                File.Move( mfile, FileManager.GetMissionInventoryDir() + sh );
            }
        }
    }

    static bool once = false;
    
    // Update is called once per frame
	void Update () {
	}

    private void DumpAllStoryConversations() {
    }

    /// <summary>
    /// Parses an embedded mission as a tag stream. The leading type byte and root name are read
    /// only to move the stream to the root compound. Title and Desc are printed when present, then
    /// the conversations: MISSION_START first, all other keys in dictionary enumeration order, and
    /// MISSION_END last.
    /// </summary>
    private void DumpConversations( string missionName, ref System.Text.StringBuilder sb ) {
        sb.Append( "=== MISSION: " + missionName + " ========================================================\r\n" );
        byte[] bytes = SaveGameManager.ReadDataEmbedded( missionName );
        MemoryStream stream = new MemoryStream( bytes );

        byte t = (byte) stream.ReadByte();
        string identifier = TagString.ReadString( stream );
        TagCompound missioninfo = new TagCompound( stream );
        sb.Append( "Title: " );
        if ( missioninfo.Contains( "Title" ) ) {
            sb.Append( (string) missioninfo[ "Title" ] + "\r\n" );
        }
        sb.Append( "Desc: " );
        if ( missioninfo.Contains( "Desc" ) ) {
            sb.Append( (string) missioninfo[ "Desc" ] + "\r\n" );
        }
        sb.Append( "==========================================================================================\r\n" );
        if ( missioninfo.Contains( "Conversations" ) ) {
            ConversationsManager cm = new ConversationsManager();
            cm.ReadData( (TagCompound) missioninfo[ "Conversations" ] );
            var convs = cm.GetConversations();
            if ( convs.ContainsKey( "MISSION_START" ) ) {
                DumpConversation( convs, "MISSION_START", ref sb );
            }
            // Start and end are skipped here because they are written separately before and after
            // this loop, so each conversation appears exactly once.
            foreach ( var convKey in convs.Keys ) {
                if ( convKey != "MISSION_START"
                    && convKey != "MISSION_END" ) {
                    DumpConversation( convs, convKey, ref sb );
                }
            }
            if ( convs.ContainsKey( "MISSION_END" ) ) {
                DumpConversation( convs, "MISSION_END", ref sb );
            }
        }
        sb.Append( "#####################################################################\r\n\r\n\r\n" );
    }

    /// <summary>
    /// Indexing convs throws for a missing name, so callers check the key first. Each page's
    /// character value is used directly as an index into ConversationPanel.characterNames.
    /// </summary>
    private void DumpConversation( Dictionary<string, Conversation> convs, string conversationName, ref StringBuilder sb ) {
        Conversation c = convs[ conversationName ];
        List<Conversation.ConversationPage> pages = c.GetPages();

        sb.Append( "--- " + conversationName + " -----------------------\r\n" );
        foreach ( var page in pages ) {
            sb.Append( "** " + ConversationPanel.characterNames[ page.character ] + " **\r\n" );
            sb.Append( page.message );
            sb.Append( "\r\n\r\n" );
        }
        sb.Append( "------------------------------------------------------------\r\n\r\n" );
    }

    /// <summary>
    /// Shared state for one MakePRPLDocs run. cmdCount numbers each command for its anchor id,
    /// currentSection holds the index line being processed, and sectionDict maps each section, in
    /// insertion order, to its list of (anchor number, command name) pairs.
    /// </summary>
    private int cmdCount;
    private string currentSection;
    private string[] docIndexLines;
    private OrderedDictionaryG< string, List< Tuple< int, string > > > sectionDict;
    /// <summary>
    /// Works in two passes. First every section file is parsed, which appends the command bodies to
    /// sbcommands and fills sectionDict. Only then are the page head, the index tables and the
    /// bodies joined, because GenerateDocSections reads sectionDict. The fields are reset at the
    /// start, so each run numbers commands from 0.
    /// </summary>
    private void MakePRPLDocs() {
        cmdCount = 0;
        currentSection = null;
        sectionDict = new OrderedDictionaryG< string, List< Tuple< int, string > > >();
        StringBuilder sbcommands = new StringBuilder();
        // Each line of the index file names one section, and that name is also the base name of a
        // .txt file in the same folder.
        docIndexLines = File.ReadAllLines( FileManager.GetBaseDataDir() + "/prpldocs/prpldocindex.txt" );
        foreach ( var section in docIndexLines ) {
            ProcessDocFile( section.Trim(), sbcommands );
        }
        StringBuilder sb = new StringBuilder();
        sb.Append( @"
<html>
<head>
	<style type='text/css'>

        html {font-family: Monaco, Consolas, 'Andale Mono', 'DejaVu Sans Mono', monospace;}
		a {text-decoration: none;}
		a:link {color: green;}
		a:visited {color: green;}
		a:hover {color: blue;}
		a:active {color: black;}	
        code {
            font-size: 90%;
            line-height: 1.2em;
            font-family: Monaco, Consolas, 'Andale Mono', 'DejaVu Sans Mono', monospace;
            white-space: pre;
            white-space: pre-wrap;
            white-space: -moz-pre-wrap;
            white-space: -o-pre-wrap;
            display: block;
            color: #555555;
			background: #f4f4f4;
		}
		.command_syntax { padding: 1px 5px; font-size: 110%; font-weight:bold; background-color: #bfc7cf; color: #000000; width:850px; }
		.command_body{ padding: 1px 1px 50px 15px; }
		.example{ padding: 0px 0px 5px 0px; }
		.description{ padding: 0px 0px 5px 0px; }
		.index {border-spacing:20px;}
		.index tr{vertical-align:top;}
		.section {width: 400px; background-color:#d0d0d0; border-spacing:1px;}
        .section th{ font-size: 120%;}
		.section td{ padding: 0px 0px 0px 4px;}
		.section tr:nth-child(odd) {background-color: #f7f7f7;}
		.section tr:nth-child(even) {background-color: #ffffff;}
		.sectionHead{background-color:#e0e7ef !important;}
		.backtotop{font-size:60%; padding:0; float:right}
    </style >
</head >
" );

        GenerateDocSections( sb );

        sb.Append( "<br/>" );
        sb.Append( sbcommands );
        sb.Append( "</html>" );

        File.WriteAllText( FileManager.GetBaseDataDir() + "/prpldocs/PRPLDocs.html", sb.ToString() );
    }

    /// <summary>
    /// A missing section file is skipped without error. Its name then never enters sectionDict, and
    /// the index shows an empty cell for it. The loop index jumps to the value ProcessDocCMD
    /// returns, so scanning resumes after that command block, and lines outside =CMD blocks are
    /// ignored.
    /// </summary>
    private void ProcessDocFile( string sect, StringBuilder sbcommands ) {
        currentSection = sect;
        string docFile = FileManager.GetBaseDataDir() + "/prpldocs/" + sect + ".txt";
        if ( File.Exists( docFile ) ) {
            var lines = File.ReadAllLines( docFile );
            for ( int i = 0; i < lines.Length; i++ ) {
                var line = lines[ i ].TrimStart();
                if ( line.StartsWith( "=CMD" ) ) {
                    i = ProcessDocCMD( sbcommands, lines, i );
                }
            }
        }
    }

    /// <summary>
    /// Lays the sections out two per row: an even index opens a row and an odd index closes it.
    /// With an odd count, rowOpen closes the last row, so 5 sections give rows of 2, 2 and 1.
    /// </summary>
    private void GenerateDocSections( StringBuilder sb ) {
        sb.Append( "<table id='index' class='index'>\r\n" );
        bool rowOpen = false;
        for ( int i = 0; i < docIndexLines.Length; i++ ) {
            if ( i % 2 == 0 ) {
                sb.Append( "<tr>\r\n" );
                rowOpen = true;
            }
            sb.Append( "<td>\r\n" );
            if ( !sectionDict.ContainsKey( docIndexLines[ i ].Trim() ) ) {
                sb.Append( "&nbsp;" );
            } else {
                GenerateDocSection( sb, docIndexLines[ i ].Trim() );
            }
            sb.Append( "</td>\r\n" );
            if ( i % 2 == 1 ) {
                sb.Append( "</tr>\r\n" );
                rowOpen = false;
            }
        }
        if ( rowOpen ) {
            sb.Append( "</tr>\r\n" );
            rowOpen = false;
        }
        sb.Append( "</table>" );
    }

    /// <summary>
    /// Lays the command links out three per row. The last link gets a colspan that fills its row:
    /// with 4 commands the last has i=3 and spans 3 columns, and with 5 it has i=4 and spans 2.
    /// Each href '#cmdN' matches the id ProcessDocCOMMAND wrote for that command.
    /// </summary>
    private void GenerateDocSection( StringBuilder sb, string section ) {
        sb.Append( "<table class='section'>\r\n" );
        sb.Append( "<thead>\r\n" );
        sb.Append( "<th colspan='3'>" + section + "</th>\r\n" );
        sb.Append( "</thead>\r\n" );
        var list = sectionDict[ section ];
        int i = 0;
        bool rowOpen = false;
        foreach ( var pair in list ) {
            if ( i % 3 == 0 ) {
                sb.Append( "<tr>\r\n" );
                rowOpen = true;
            }
            string added;
            if ( i == list.Count - 1 ) {
                added = "colspan='" + ( 3 - i % 3 ) + "'";
            } else {
                added = string.Empty;
            }
            sb.Append( "<td " + added + " ><a href='#cmd" + pair.Item1 + "'>" + pair.Item2 + "</a></td>\r\n" );
            if ( i % 3 == 2 ) {
                sb.Append( "</tr>\r\n" );
                rowOpen = false;
            }
            ++i;
        }
        if ( rowOpen ) {
            sb.Append( "</tr>\r\n" );
            rowOpen = false;
        }
        sb.Append( "</table>\r\n" );
    }




    /// <summary>
    /// Starts at the =CMD line and scans to =ENDCMD, dispatching the =COMMAND, =DESC and =EX
    /// markers and ignoring other lines. The DESC and EX handlers return the index of their end
    /// marker, so the loop's increment steps past it. The return value is the =ENDCMD index, or
    /// lines.Length if there is none, which the caller uses to resume.
    /// </summary>
    private int ProcessDocCMD( StringBuilder sb, string[] lines, int pos ) {
        sb.Append( "\r\n<div class='command'>\r\n" );
        int i = pos;
        for ( ; i < lines.Length; i++ ) {
            var line = lines[ i ].TrimStart();
            if ( line.StartsWith( "=ENDCMD" ) ) {
                break;
            }
            if ( line.StartsWith( "=COMMAND" ) ) {
                ProcessDocCOMMAND( sb, line );
            } else if ( line.StartsWith( "=DESC" ) ) {
                i = ProcessDocDESC( sb, lines, i );
            } else if ( line.StartsWith( "=EX" ) ) {
                i = ProcessDocEX( sb, lines, i );
            }
        }
        // The second closing div matches the command_body div that ProcessDocDESC opens and leaves
        // open.
        sb.Append( "</div>\r\n" );
        sb.Append( "</div>\r\n" );
        return i;
    }

    private void ProcessDocSECTION( StringBuilder sb, string l ) {
        string section = l.Substring( "=SECTION".Length ).Trim();
        currentSection = section;
    }

    /// <summary>
    /// The index name is the text before the first space or '('; for example, "=COMMAND add(a b)"
    /// lists as "add". The pair is filed under currentSection, and that section's list is created
    /// the first time it is needed.
    /// </summary>
    private void ProcessDocCOMMAND( StringBuilder sb, string l ) {
        string command = l.Substring( "=COMMAND".Length ).Trim();
        var xx = command.Split( new[] { ' ', '(' } );
        List< Tuple<int, string> > l2;
        if ( sectionDict.ContainsKey( currentSection ) ) {
            l2 = sectionDict[ currentSection ];
        } else {
            l2 = new List< Tuple<int, string> >();
            sectionDict[ currentSection ] = l2;
        }
        l2.Add( new Tuple< int, string >( cmdCount, xx[ 0 ] ) );

        sb.Append( "<div id='cmd" + cmdCount + "' class='command_syntax'>\r\n" );
        sb.Append( command );
        sb.Append( "<span class='backtotop'>" );
        sb.Append( "<a href='#index'>[TOP]</a>" );
        sb.Append( "</span>" );
        sb.Append( "</div>\r\n" );
        cmdCount++;
    }

    /// <summary>
    /// Joins the description lines into one paragraph, each trimmed at the end and followed by a
    /// space, until a line whose trimmed text is =ENDDESC. The command_body div stays open so the
    /// examples that follow nest inside it, and the Examples heading is written here.
    /// </summary>
    private int ProcessDocDESC( StringBuilder sb, string[] lines, int pos ) {
        sb.Append( "<div class='command_body'>\r\n" );
        sb.Append( "<div class='description'>\r\n" );
        sb.Append( "<b>Description</b>\r\n" );
        sb.Append( "<div>\r\n" );
        int i = pos + 1;
        for ( ; i < lines.Length; i++ ) {
            if ( lines[ i ].Trim() == "=ENDDESC" ) {
                break;
            }
            sb.Append( lines[ i ].TrimEnd() + " " );
        }
        sb.Append( "</div>\r\n" );
        sb.Append( "</div>\r\n" );
        sb.Append( "<div>\r\n" );
        sb.Append( "<b>Examples</b>\r\n" );
        sb.Append( "</div>\r\n" );
        return i;
    }

    /// <summary>
    /// Keeps leading indentation and line breaks, since only trailing whitespace is trimmed; the
    /// code style's pre-wrap preserves them on the page. The block ends at a line whose trimmed
    /// text is =ENDEX.
    /// </summary>
    private int ProcessDocEX( StringBuilder sb, string[] lines, int pos ) {
        sb.Append( "<div class='example'>\r\n" );
        sb.Append( "<code>" );
        int i = pos + 1;
        for ( ; i < lines.Length; i++ ) {
            if ( lines[ i ].Trim() == "=ENDEX" ) {
                break;
            }
            sb.Append( lines[ i ].TrimEnd() + "\r\n" );
        }
        sb.Append( "</code>\r\n" );
        sb.Append( "</div>\r\n" );
        return i;
    }

    
    /// <summary>
    /// Parallax offset for one layer. The mouse values are treated as fractions with 0.5 at the
    /// centre. At the centre the image extends deltaShift past each edge, and moving the mouse
    /// shifts both edges the opposite way, clamped to [-2d, 0] on the min side and [0, 2d] on the
    /// max side. Example with d=3 and mouseX=1: the shift is -3, the left edge is -6 and the right
    /// edge is 0.
    /// </summary>
    private void ShiftBackgroundLayer(Image background, float deltaShift, float mouseX, float mouseY) {
        float deltaShift2 = deltaShift * 2.0f;
        float deltaRexShiftX = -(mouseX - 0.5f) * 2.0f * deltaShift;
        float deltaRexShiftY = -(mouseY - 0.5f) * 2.0f * deltaShift;

        float deltaLeftShiftX = -deltaShift + deltaRexShiftX;
        if (deltaLeftShiftX < -deltaShift2) deltaLeftShiftX = -deltaShift2;
        if (deltaLeftShiftX > 0) deltaLeftShiftX = 0;
        float deltaLeftShiftY = -deltaShift + deltaRexShiftY;
        if (deltaLeftShiftY < -deltaShift2) deltaLeftShiftY = -deltaShift2;
        if (deltaLeftShiftY > 0) deltaLeftShiftY = 0;

        float deltaRightShiftX = deltaShift + deltaRexShiftX;
        if (deltaRightShiftX < 0) deltaRightShiftX = 0;
        if (deltaRightShiftX > deltaShift2) deltaRightShiftX = deltaShift2;
        float deltaRightShiftY = deltaShift + deltaRexShiftY;
        if (deltaRightShiftY < 0) deltaRightShiftY = 0;
        if (deltaRightShiftY > deltaShift2) deltaRightShiftY = deltaShift2;

        background.rectTransform.offsetMin = new Vector2(deltaLeftShiftX, deltaLeftShiftY);
        background.rectTransform.offsetMax = new Vector2(deltaRightShiftX, deltaRightShiftY);
    }

    public void QuitGame() {
		Application.Quit ();
	}
	
	/// <summary>
	/// Any unlisted res keeps the 1024x768 default. Every choice is applied windowed, because the
	/// last argument is false.
	/// </summary>
	public void SetRes(int res) {
        int width = 1024;
		int height = 768;
		if (res == 0) {
            // 4:3
                width = 1024;
                height = 768;
		} else if (res == 1) {
            // 16:9
                width = 1440;
                height = 810;
        } else if (res == 2) {
                width = 1600;
                height = 900;
        } else if (res == 3) {
            // 16:9
            width = 1920;
            height = 1080;
        } else if (res == 4) {
            // 16:10
                width = 1920;
                height = 1200;
        }

        Screen.SetResolution(width, height, false);
	}

	public void SetFullscreen(bool full) {
		Screen.fullScreen = full;
	}

	/// <summary>
	/// Sets the shared GameSpace dimensions. An unlisted size leaves the previous values unchanged.
	/// </summary>
	public void SetGameSize(int size) {
		if (size == 0) {
			GameSpace.GAMESPACE_WIDTH = 400;
			GameSpace.GAMESPACE_HEIGHT = 400;
		} else if (size == 1) {
			GameSpace.GAMESPACE_WIDTH = 680;
			GameSpace.GAMESPACE_HEIGHT = 400;
		} else if (size == 2) {
			GameSpace.GAMESPACE_WIDTH = 800;
			GameSpace.GAMESPACE_HEIGHT = 800;
		} else if (size == 3) {
			GameSpace.GAMESPACE_WIDTH = 1360;
			GameSpace.GAMESPACE_HEIGHT = 800;
		} else if (size == 4) {
			GameSpace.GAMESPACE_WIDTH = 1200;
			GameSpace.GAMESPACE_HEIGHT = 1200;
		} else if (size == 5) {
			GameSpace.GAMESPACE_WIDTH = 2000;
			GameSpace.GAMESPACE_HEIGHT = 1200;
		} else if (size == 6) {
			GameSpace.GAMESPACE_WIDTH = 1200;
			GameSpace.GAMESPACE_HEIGHT = 2000;
		} else if (size == 7) {
			GameSpace.GAMESPACE_WIDTH = 2000;
			GameSpace.GAMESPACE_HEIGHT = 2000;
		} else if (size == 8) {
			GameSpace.GAMESPACE_WIDTH = 4000;
			GameSpace.GAMESPACE_HEIGHT = 4000;
		}
	}

	public void ShowLoad(bool active) {
		menuGameObject.SetActive (active);
		if (active) {
			graphicsMenuButton.SetActive (false);
			soundMenuButton.SetActive (false);
			miscMenuButton.SetActive (false);
			menuManager.SaveLoadPanelShow ();
		}
	}

	/// <summary>
	/// The main menu panel is hidden or shown only when Encoder.CheckKey accepts the stored key;
	/// otherwise it keeps its state alongside the settings.
	/// </summary>
	public void ShowSettings(bool active) {
		menuGameObject.SetActive (active);

        uint keyHash, keyCheck;
		if ( Encoder.CheckKey( FileManager.GetKey(), out keyHash, out keyCheck ) ) {
            mainMenuGameObject.SetActive( !active );
		}

		if (active) {
			graphicsMenuButton.SetActive (true);
			soundMenuButton.SetActive (true);
			miscMenuButton.SetActive (true);
			menuManager.GraphicsPanelShow ();
		}
	}

	public void ShowCredits(bool active) {
		mainMenuGameObject.SetActive (!active);
		canvas.SetActive (!active);
		backgroundCanvas.SetActive (!active);
        creditsGameObject.SetActive (active);

		// The credits panel is created once from Resources, even on a call that closes credits,
		// and is parented with worldPositionStays false so it keeps its local layout.
		if (creditsPanel == null) {
			creditsPanel = Instantiate(Resources.Load("CreditsPanel")) as GameObject;
			creditsPanel.transform.SetParent(creditsGameObject.transform, false);
		}

        if ( active ) {
            AudioController.PlayMusic( "Credits" );
        } else {
            AudioController.PlayMusic( "MainMenu-FearNoParticle" );
        }
	}

    public void ShowHowTo( bool active ) {
        mainMenuGameObject.SetActive( !active );
        howToGameObject.SetActive( active );
    }

    public void ShowMissions(bool active) {
        mainMenuGameObject.SetActive(!active);
        canvas.SetActive(!active);
        backgroundCanvas.SetActive(!active);
        missionsGameObject.SetActive(active);
    }

    public void ShowInception( bool active ) {
        mainMenuGameObject.SetActive( !active );
        canvas.SetActive( !active );
        backgroundCanvas.SetActive( !active );
        inceptionGameObject.SetActive( active );
    }

    public void ShowMissionMaker(bool active) {
        missionMakerGameObject.SetActive(active);
        mainMenuGameObject.SetActive(!active);
	}

    public void ShowHeapCarousel() {
        GameSettings.exchangeGridView = false;
        GameSettings.Write();
        ShowMissionHeap( true );
    }

    public void ShowHeapGrid() {
        GameSettings.exchangeGridView = true;
        GameSettings.Write();
        ShowMissionHeap( true );
    }

    /// <summary>
    /// Handles two exchange views. The grid view keeps the main canvas on and hides the perspective
    /// canvas, while the carousel hides the main canvas and keeps the perspective canvas on.
    /// Opening either view forces the other view's object off, and closing turns off only the
    /// current view's object.
    /// </summary>
    public void ShowMissionHeap(bool active) {
		mainMenuGameObject.SetActive(!active);
        exchangeFilters.SetActive(active);
        
        if ( GameSettings.exchangeGridView ) {
            canvas.SetActive( true );
            backgroundCanvas.SetActive( !active );
            if ( active ) {
                missionHeapGameObject.SetActive( false );
            }
            perspectiveCanvas.SetActive( !active );
            gridMissionHeapGameObject.SetActive( active );
        } else {
            canvas.SetActive( !active ); 
            backgroundCanvas.SetActive( !active );
            perspectiveCanvas.SetActive( true );
            missionHeapGameObject.SetActive( active );
            if ( active ) {
                gridMissionHeapGameObject.SetActive( false );
            }
        }
    }

	public void ShowEditor(bool active) {
		mainMenuGameObject.SetActive (!active);
		editorGameObject.SetActive (active);
	}

	/// <summary>
	/// The editor is turned on only when opening. Closing shows the main menu again but leaves the
	/// editor objects in their current state, and FindChild finds the loadout panel by its name.
	/// </summary>
	public void ShowShipEditor(bool active) {
		mainMenuGameObject.SetActive (!active);
		if (active) {
			shipEditorGameObject.SetActive (active);
		    shipEditorGameObject.transform.FindChild ("EditLoadoutPanel").gameObject.SetActive (active);
		}
	}

    public void ShowAchievements( bool active ) {
        mainMenuGameObject.SetActive( !active );
        achievementsGameObject.SetActive( active );
    }

    public void ShowCorporateName( bool active ) {
        mainMenuGameObject.SetActive( !active );
        corporateNameGameObject.SetActive( active );
    }

	public void VisitHomepage() {
		Application.OpenURL("http://homepage.example");
	}

	/// <summary>
	/// The browser panel is created on first use and shared with LoadLogoIconClicked. Both set its
	/// options on every call because the instance is shared, and only files with the given
	/// extension are offered.
	/// </summary>
	public void LoadMissionClicked() {
		if (fileBrowser == null) {
			GameObject fileBrowserPanel = Instantiate(fileBrowserPanelPrefab);
			fileBrowser = fileBrowserPanel.GetComponent<SkywardFileBrowser>();
		}
		fileBrowser.Settings.RestrictOutputToOneFile = true;
		fileBrowser.Settings.AllowFolderAsOutput = false;
		fileBrowser.OpenFile (FileManager.GetBaseDataDir(), FileBrowserOutput, FileBrowserWindowClosed, "pf1");
		fileBrowser.ShowWindow ();
	}

	public void LoadLogoIconClicked() {
		if (fileBrowser == null) {
			GameObject fileBrowserPanel = Instantiate(fileBrowserPanelPrefab);
			fileBrowser = fileBrowserPanel.GetComponent<SkywardFileBrowser>();
		}
		fileBrowser.Settings.RestrictOutputToOneFile = true;
		fileBrowser.Settings.AllowFolderAsOutput = false;
		fileBrowser.OpenFile (FileManager.GetBaseDataDir(), FileBrowserLogoIconOutput, FileBrowserWindowClosed, "png");
		fileBrowser.ShowWindow ();
	}

	/// <summary>
	/// A cancelled or empty selection does nothing; otherwise only the first path is used.
	/// </summary>
	void FileBrowserLogoIconOutput(string[] paths) {
		if (paths != null && paths.Length > 0) {
			corporateNameGameObject.GetComponentInChildren<CNPanel> ().LoadLogoIcon (paths [0]);
		}
	}

	/// <summary>
	/// Only the first selected path is loaded, and null or empty results, such as from a cancelled
	/// dialog, are ignored.
	/// </summary>
	void FileBrowserOutput(string[] paths) {
		if (paths != null && paths.Length > 0) {
			LoadingScreen.LoadGame(paths[0], false, false, CATEGORY.NONE, -1);
		}
	}

	void FileBrowserWindowClosed() {
	}
}
