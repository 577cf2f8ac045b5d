/*
 * Routes all per-frame player and editor input for the game view. HandleInput relies on being
 * polled once per frame, since it reads Unity's per-frame key and button edges and counts frames
 * for single-step repeat. It pans and zooms the camera, always passing the result through
 * EnsurePan so the view stays near the map. It also handles hotkeys and sends mouse presses,
 * releases, holds and movement to OnMouseDown, OnMouseUp, OnMouse and OnMouseMove. Those handlers
 * read and change the shared GameSpace.instance singleton and the GameControls object. Fields on
 * this class carry state between frames, such as drag anchors, the selection box, the zoom notch,
 * the last mouse cells and click timing. Selected ship ghosts are placed by ParkShipGhosts, which
 * picks a placement strategy and checks overlaps with oriented-box tests.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Holds no MonoBehaviour lifecycle of its own; the owner constructs it with the GameControls and
/// camera it drives and must call HandleInput itself.
/// </summary>
public class InputManager
{
   Camera mainCamera;
   GameControls gameControls;
   int ALT_MOUSE_DIST = 24;
   /// <summary>
   /// Distance in world units between a selected ship and the cursor's cell centre below which the
   /// ghost keeps its heading and the move becomes a slide instead of a turn; used both while
   /// hovering (OnMouseMove) and when the move is committed (OnMouseUp).
   /// </summary>
   int AUTO_SLIDE_DIST = 50;

   /// <summary>
   /// Set by OnMouseDown when a press lands within one cell of a patrol token, moved to the cursor
   /// cell by OnMouseMove every frame while set, and cleared by the next OnMouseUp.
   /// </summary>
   PatrolCoordinateToken grabbedPatrolToken;

   /// <summary>
   /// The sign of x is the on/off flag for the drag-select box: a negative x means no box is
   /// active, and any x &gt;= 0 is the world point where the drag began.
   /// </summary>
   private Vector3 _selectionBoxStart = new Vector3(-1.0f, -1.0f, 0.0f);
   /// <summary>
   /// Writing this property also drives the visible box, so assign through it rather than the
   /// backing field when starting or ending a drag.
   /// </summary>
   public Vector3 selectionBoxStart
   {
      get
      {
        return _selectionBoxStart;
      }
      set
      {
         _selectionBoxStart = value;
         // Starting a box shows it with both corners on the press point, giving a zero-size box
         // that OnMouseMove then stretches by moving endLoc.
         if (_selectionBoxStart.x >= 0.0f)
         {
            GameSpace.instance.selectionBox.gameObject.SetActive(true);
            GameSpace.instance.selectionBox.startLoc = _selectionBoxStart;
            GameSpace.instance.selectionBox.endLoc = _selectionBoxStart;
         }
         else
         {
            GameSpace.instance.selectionBox.gameObject.SetActive(false);
         }
      }
    }

   /// <summary>
   /// float.MinValue in x means no map drag is in progress; otherwise it holds the world point that
   /// was under the cursor when the right or middle button (whichever is bound to MovesMap) went
   /// down.
   /// </summary>
   Vector3 moveMapStart = new Vector3(float.MinValue, float.MinValue, float.MinValue);
   public EmitterControlPanel emitterControlPanel;

   /// <summary>
   /// Zoom step; zoomLevel is set to 8 / zoomNotch, and zoom keys or the wheel change it by 2
   /// within 4..64. The default 16 gives 0.5 world units per screen pixel; 64 gives 0.125, the
   /// closest view, and 4 gives 2.0, the widest.
   /// </summary>
   int zoomNotch = 16;

   /// <summary>
   /// Last build-ghost position and rotation seen by OnMouseMove, so the validity colour is
   /// recomputed only when one of them changes; float.MinValue forces the first comparison to
   /// differ.
   /// </summary>
   Vector3 lastShipBuildGhostPosition = new Vector3(float.MinValue, float.MinValue, float.MinValue);
   Vector3 lastShipBuildGhostRotation = new Vector3(float.MinValue, float.MinValue, float.MinValue);

   /// <summary>
   /// Previous and current grid cell under the mouse, both updated at the start of OnMouseMove;
   /// comparing them detects cell changes, and the previous one is also the cell a second press
   /// must match to count as a double click.
   /// </summary>
   int lastMouseMoveCellX = -1;
   int lastMouseMoveCellY = -1;
   int mouseMoveCellX = -1;
   int mouseMoveCellY = -1;

   int lastParkCellX = -1;
   int lastParkCellY = -1;
   float lastParkAngle = float.MinValue;

   /// <summary>
   /// Single-step hold state: the counter is frames left before the next repeat step, and the count
   /// is how many steps this hold has fired; both reset when the key is released.
   /// </summary>
   int singleStepFireCounter = 0;
   int singleStepFireCount = 0;

   /// <summary>
   /// Latches true once a drag-to-aim passes its distance threshold, so aiming continues even if
   /// the cursor later comes back close to the press cell.
   /// </summary>
   bool mouseAimTriggered = false;

   /// <summary>
   /// True from a left press on a unit or command module until the next release; in edit mode this
   /// lets OnMouseMove drag the grabbed object cell by cell.
   /// </summary>
   bool mouseDownOnUnitSelect = false;
   bool mouseDownOnShipSelect = false;
   /// <summary>
   /// Time.time of the last press that was not itself a double click; because a double click
   /// returns without updating it, a further press still inside 0.2 s of that first press counts
   /// again.
   /// </summary>
   float doubleClickStart = 0.0f;

   public InputManager(GameControls gameControls, Camera mainCamera)
   {
      this.mainCamera = mainCamera;
      this.gameControls = gameControls;
   }

   //Returns true if the mouse is at the very left of the screen and is fullscreen
   bool BumpLeft()
   {
      // Exact pixel equality, so edge panning fires only while the cursor is pinned to the
      // outermost column or row; in windowed mode all four tests are false.
      return Screen.fullScreen && Input.mousePosition.x == 0;
   }

   //Returns true if the mouse is at the very right of the screen and is fullscreen
   bool BumpRight()
   {
      return Screen.fullScreen && Input.mousePosition.x == Screen.width - 1;
   }

   //Returns true if the mouse is at the very top of the screen and is fullscreen
   bool BumpUp()
   {
      return Screen.fullScreen && Input.mousePosition.y == Screen.height - 1;
   }

   //Returns true if the mouse is at the very bottom of the screen and is fullscreen
   bool BumpDown()
   {
      return Screen.fullScreen && Input.mousePosition.y == 0;
   }

   //Adjusts the target position to ensure that it is not so far away that the play area is not visible
   //For efficiency's sake, only pass in ints as the Vector3's x and y
   Vector3 EnsurePan(Vector3 target, float targetZoom = float.MinValue)
   {
      // float.MinValue is the "use current zoom" sentinel, so callers can clamp for a zoom they
      // are about to apply or for the present one.
      if (targetZoom == float.MinValue)
      {
         targetZoom = GameSpace.instance.zoomLevel;
      }
      int screenWidth = Screen.width;
      int screenHeight = Screen.height;
      // An odd height is reduced by one so half the viewport height comes out as a whole number of
      // pixels.
      if (screenHeight % 2 != 0)
      {
         screenHeight--;
      }
      // Viewport size in world units is pixels times zoom; for example 1920x1080 at zoom 0.5
      // covers 960x540 world units, and left/right/top/bottom are that box centred on the target.
      float screenCalcWidth = screenWidth * targetZoom;
      float screenCalcHeight = screenHeight * targetZoom;
      float gsWidth = GameSpace.GAMESPACE_WIDTH;
      float gsHeight = GameSpace.GAMESPACE_HEIGHT;
      float left = target.x - screenCalcWidth / 2.0f;
      float right = target.x + screenCalcWidth / 2.0f;
      float top = target.y + screenCalcHeight / 2.0f;
      float bottom = target.y - screenCalcHeight / 2.0f;
      // The margin is zero at every zoom, so it drops out of every clamp below.
      float streetMargin = 0 * targetZoom;

      int halfScreenHeight = Screen.height / 2;
      int halfScreenWidth = Screen.width / 2;

      // How far past each map edge the view may go, in screen pixels: half the screen size, but
      // never less than 400. Each is multiplied by zoom where compared with world coordinates.
      int panTop = halfScreenHeight < 400 ? 400 : halfScreenHeight;
      int panBottom = halfScreenHeight < 400 ? 400 : halfScreenHeight;
      int panLeft = halfScreenWidth < 400 ? 400 : halfScreenWidth;
      int panRight = halfScreenWidth < 400 ? 400 : halfScreenWidth;

      // Both sides are in screen pixels: if the map plus both overshoot margins fits inside the
      // screen, the camera is simply centred. Since panLeft equals panRight the two margin terms
      // cancel, leaving x at floor(gsWidth / 2) + 0.1.
      if (gsWidth / targetZoom <= screenCalcWidth / targetZoom - panLeft - panRight)
      {
         target.x = (int)(gsWidth / 2) + 0.1f - (panLeft / 2) * targetZoom + (panRight / 2) * targetZoom;
      }
      else if (left < -streetMargin - panLeft * targetZoom)
      {
         target.x = (int)(-streetMargin - panLeft * targetZoom + screenCalcWidth / 2) + 0.1f;
      }
      else if (right >= gsWidth + panRight * targetZoom + streetMargin)
      {
         target.x = (int)(gsWidth + panRight * targetZoom + streetMargin - screenCalcWidth / 2) + 0.1f;
      }

      // Same three cases vertically, with the bottom edge clamped against panBottom and the top
      // against panTop.
      if (gsHeight / targetZoom <= screenCalcHeight / targetZoom - panTop - panBottom)
      {
         target.y = (int)(0 + gsHeight / 2) + 0.1f - (panTop / 2) * targetZoom + (panBottom / 2) * targetZoom;
      }
      else if (bottom < -streetMargin - panBottom * targetZoom)
      {
         target.y = (int)(-streetMargin - panBottom * targetZoom + screenCalcHeight / 2) + 0.1f;
      }
      else if (top >= gsHeight + panTop * targetZoom + streetMargin)
      {
         target.y = (int)(gsHeight + panTop * targetZoom + streetMargin - screenCalcHeight / 2) + 0.1f;
      }
      // set camera in half pixel levels
      target.x = (int) (Mathf.RoundToInt(target.x / 2.0f) * 2);
      target.y = (int) (Mathf.RoundToInt(target.y / 2.0f) * 2);
      return target;
   }

   /// <summary>
   /// Per-frame entry point. The order is screenshots, then wheel and keyboard zoom and rotation,
   /// keyboard and edge panning, editor and global hotkeys, then map-drag anchoring, mouse dispatch
   /// and map dragging. The editor patrol-token and clone keys return early, which skips all the
   /// mouse handling for that frame.
   /// </summary>
   public void HandleInput()
   {
      #region Screenshot button presses
      // simple screenshot
      if (ControlsManager.GetKeyDown("Screenshot"))
      {
         AudioController.Play("Screenshot");
         bool mapScreen = false;
         GameSpace.instance.TakeScreenShot(mapScreen);
      }
      // map screenshots
      else if (ControlsManager.GetKeyDown("MapScreenshot"))
      {
         AudioController.Play("Screenshot");
         bool mapScreen = true;
         GameSpace.instance.TakeScreenShot(mapScreen);
      }
      #endregion

      // Scroll wheel actions
      float ScrollDelta = Input.GetAxis("Mouse ScrollWheel");
      // Wheel, rotation keys, zoom keys and the omni build key are ignored while the pointer is
      // over menu UI.
      if (!gameControls.IsOverMenuUI())
      {
         // Decides what the wheel does in ZoomsRotates mode: it rotates when ships are selected or
         // a ship is being placed, and zooms otherwise.
         bool shipControlMod = GameSpace.instance.selectedShips.Count != 0 || gameControls.buildShipType != null;
         float rotShip = 0;
         bool zoomShift = false;
         bool zoomCtrl = false;

         if (ControlsManager.wheel == ControlsManager.WheelAction.Nothing)
         {
            ;
         }
         else if (ControlsManager.wheel == ControlsManager.WheelAction.Rotates)
         {
            //mouse scroll action is rotation
            rotShip = ScrollDelta;
         }
         else if (ControlsManager.wheel == ControlsManager.WheelAction.Zooms)
         {
            //mouse scroll action is zooming
            zoomShift = (ScrollDelta > 0);
            zoomCtrl = (ScrollDelta < 0);
         }
         // ZoomRotates
         else if (ControlsManager.wheel == ControlsManager.WheelAction.ZoomsRotates)
         {
            // Do a rotation if Ship or Build is selected, zoom otherwise
            if (shipControlMod)
            {
               rotShip = ScrollDelta;
            }
            else
            {
               zoomShift = (ScrollDelta > 0);
               zoomCtrl = (ScrollDelta < 0);
            }
         }

         // rotation key binds
         if (ControlsManager.GetKeyDownRepeat("RotateShipRight") == true)
         {
            rotShip = -0.1f;
         }
         if (ControlsManager.GetKeyDownRepeat("RotateShipLeft") == true)
         {
            rotShip = 0.1f;
         }
         // zooming key binds
         if (ControlsManager.GetKeyDown("ZoomMapIn") == true)
         {
            zoomShift = true;
         }
         if (ControlsManager.GetKeyDown("ZoomMapOut") == true)
         {
            zoomCtrl = true;
         }

         if (!gameControls.IsOverEditUI())
         {
            if (ControlsManager.GetKeyDown("BuildOmni"))
            {
               gameControls.BuildLandOmniClicked();
            }
         }

         // Drag-to-aim: while the button is held after a press, the ghost faces from the centre of
         // the press cell toward the cursor.
         if (ControlsManager.dragRotate)
         {
            // if mouse-based ship angle is in progress, then update angle
            if (gameControls.buildShipDownX != -1)
            {
               Vector3 realpos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
               // World coordinates of the centre of the cell where the build press happened, which
               // is the pivot for the aim angle.
               float dx = realpos.x - (gameControls.buildShipDownX*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
               float dy = realpos.y - (gameControls.buildShipDownY*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);

               // Aiming starts only once the cursor is more than 8 world units from the pivot; for
               // example dx = 10, dy = 0 triggers it and gives angle 0, so the ghost faces along
               // +x.
               if(mouseAimTriggered || Mathf.Sqrt(dx*dx+dy*dy) > 8.0f)
               {
                  mouseAimTriggered = true;
                  float angle = Mathf.Atan2(dy, dx);

                  if (gameControls.buildShipType != null)
                  {
                     gameControls.shipBuildGhost.offsetTransform.eulerAngles = new Vector3(0, 0, angle * (180/(float)Math.PI));
                     gameControls.shipBuildGhost.SetValidLocationColor();
                     // Stored in radians; OnMouseUp reads it to orient the command module it
                     // builds.
                     gameControls.buildShipAngle = angle;
                  }
               }
               else
               {
                  mouseAimTriggered = false;
               }
            }
            // if mouse-based ship move angle is in progress, then update angle
            if (gameControls.moveShipDownX != -1)
            {
               Vector3 realpos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
               float dx = realpos.x - (gameControls.moveShipDownX*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
               float dy = realpos.y - (gameControls.moveShipDownY*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);

               if(mouseAimTriggered || Mathf.Sqrt(dx*dx+dy*dy) > 16.0f)
               {
                  mouseAimTriggered = true;
                  float angle = Mathf.Atan2(dy, dx);

                  // Marks the heading as chosen by hand, so OnMouseMove keeps this angle for the
                  // formation and OnMouseUp does not auto-slide.
                  gameControls.manualRotateShip = true;
                  foreach (CommandModule cm in GameSpace.instance.selectedShips)
                  {
                     if (cm.enemy)
                     {
                        continue;
                     }
                     cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, angle * (180/(float)Math.PI));
                     cm.shipGhost.SetValidLocationColor(cm, new List<object>(GameSpace.instance.selectedShips.ToArray()));
                  }
               }
               // Re-parks every selected ghost around the press cell each frame so the formation
               // follows the newly aimed heading.
               ParkShipGhosts(gameControls.moveShipDownX, gameControls.moveShipDownY);
            }
            else
            {
               // With no move drag in progress, the aim latch is cleared so the next drag starts
               // under threshold again.
               mouseAimTriggered = false;
            }
         }

         // if ship or build is currently managing
         // turn ship ghost by angle degrees
         if (rotShip != 0)
         {
            if (gameControls.buildShipType != null)
            {
               float nextAngle;
               if (ControlsManager.GetKey("MicroRotateShip"))
               {
                  // Fine rotation adds rotShip * 5 degrees, so a key press (0.1) turns 0.5
                  // degrees.
                  nextAngle = gameControls.shipBuildGhost.offsetTransform.eulerAngles.z;
                  nextAngle += rotShip * 5;
               }
               else
               {
                  // snap the angle down to a 10 degree step
                  // then go to the next and previous step when scrolling
                  nextAngle = ( (int)((gameControls.shipBuildGhost.offsetTransform.eulerAngles.z + 0.001f) / 10.0f) ) * 10;
                  nextAngle += rotShip * 100;
               }
               gameControls.shipBuildGhost.offsetTransform.eulerAngles = new Vector3(0,0,nextAngle);
               gameControls.shipBuildGhost.SetValidLocationColor();
               // Converted to radians so it matches the angle written by drag-to-aim.
               gameControls.buildShipAngle = nextAngle * Mathf.Deg2Rad;
            }
            else
            {
               gameControls.manualRotateShip = true;

               foreach (CommandModule cm in GameSpace.instance.selectedShips)
               {
                  if (cm.enemy)
                  {
                     continue;
                  }
                  float nextAngle;
                  if (ControlsManager.GetKey("MicroRotateShip"))
                  {
                     nextAngle = cm.shipGhost.offsetTransform.eulerAngles.z;
                     nextAngle += rotShip * 5;
                  }
                  else
                  {
                     // snap the angle down to a 10 degree step
                     // then go to the next and previous step when scrolling
                     nextAngle = ( (int)((cm.shipGhost.offsetTransform.eulerAngles.z + 0.001f) / 10.0f) ) * 10;
                     nextAngle += rotShip * 100;
                  }
                  cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, nextAngle);
                  cm.shipGhost.SetValidLocationColor(cm, new List<object>(GameSpace.instance.selectedShips.ToArray()));
               }
            }
         }

         // Zooming
         int zoomMax = 64;
         // Zoom in by one notch; for example 16 becomes 18, so zoomLevel becomes 8/18, about 0.444
         // world units per pixel.
         if (zoomShift && zoomNotch < zoomMax)
         {
            zoomNotch = zoomNotch + 2;
            GameSpace.instance.zoomLevel = 8.0f/zoomNotch;

            //moving to wherever your finger is resting,
            Vector3 desiredPosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            Vector3 cameraCenterToMouse = (desiredPosition - mainCamera.transform.position);

            //This ratio controls how far toward the mouse the camera moves when you scroll in.
            //The smaller the denominator, the closer to the mouse the camera will zoom... until
            //such point as the zoom level is equal to max zoom (EnsurePan() doesn't let you go
            //off the map) when the mouse will stay relatively stationary.
            cameraCenterToMouse = cameraCenterToMouse / 1.25f;

            //calculate new position
            Vector3 pan = new Vector3((int)(desiredPosition - cameraCenterToMouse).x, (int)(desiredPosition - cameraCenterToMouse).y, mainCamera.transform.position.z);

            //move it
            mainCamera.gameObject.transform.position = EnsurePan(pan, float.MinValue);
         }
         else if (zoomCtrl && zoomNotch > 4)
         {
            zoomNotch = zoomNotch - 2;
            GameSpace.instance.zoomLevel = 8.0f/zoomNotch;

            mainCamera.gameObject.transform.position = EnsurePan(mainCamera.gameObject.transform.position, float.MinValue);
         }

         
      }
      // Pan speed is scaled by zoom so the map slides the same number of screen pixels per frame
      // at any zoom; for example a setting of 10 at zoom 0.5 moves 5 world units per frame.
      float moveSpeed = ControlsManager.keyboardScroll * GameSpace.instance.zoomLevel;
      float bumpSpeed = ControlsManager.bumpScroll * GameSpace.instance.zoomLevel;

      if (moveSpeed < 0){ moveSpeed = 4; } //set a just in case
      if (bumpSpeed < 4){ bumpSpeed = 4; } //set a just in case

      if (!gameControls.IsOverMenuUI())
      {
         // Keyboard panning and the speed keys are blocked only when the editor is active and the
         // pointer is over the edit UI.
         if (!GameSpace.editMode || !gameControls.IsOverEditUI())
         {
            if (ControlsManager.GetKey("MoveMapRight"))
            {
               mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x+ moveSpeed,mainCamera.transform.position.y,mainCamera.transform.position.z), float.MinValue);
            }
            if (ControlsManager.GetKey("MoveMapLeft"))
            {
               mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x-moveSpeed,mainCamera.transform.position.y,mainCamera.transform.position.z), float.MinValue);
            }
            if (ControlsManager.GetKey("MoveMapUp"))
            {
               mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x,mainCamera.transform.position.y+moveSpeed,mainCamera.transform.position.z), float.MinValue);
            }
            if (ControlsManager.GetKey("MoveMapDown"))
            {
               mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x,mainCamera.transform.position.y-moveSpeed,mainCamera.transform.position.z), float.MinValue);
            }
            if (ControlsManager.GetKeyDown("IncreaseSpeed") && !GameSpace.instance.SPEED_CONTROL_DISABLED)
            {
               gameControls.IncreaseSpeed();
            }
            if (ControlsManager.GetKeyDown("DecreaseSpeed") && !GameSpace.instance.SPEED_CONTROL_DISABLED)
            {
               gameControls.DecreaseSpeed();
            }
         }
      }
      // Edge-bump panning runs even over UI, since the bump tests depend only on the cursor
      // touching the screen edge in fullscreen.
      if (BumpRight())
      {
         mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x+bumpSpeed,mainCamera.transform.position.y,mainCamera.transform.position.z), float.MinValue);
      }
      if (BumpLeft())
      {
         mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x-bumpSpeed,mainCamera.transform.position.y,mainCamera.transform.position.z), float.MinValue);
      }
      if (BumpUp())
      {
         mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x,mainCamera.transform.position.y+bumpSpeed,mainCamera.transform.position.z), float.MinValue);
      }
      if (BumpDown())
      {
         mainCamera.transform.position = EnsurePan(new Vector3(mainCamera.transform.position.x,mainCamera.transform.position.y-bumpSpeed,mainCamera.transform.position.z), float.MinValue);
      }
      // Editor and global hotkeys run only when the pointer is over neither menu nor edit UI and
      // the menu panel is hidden.
      if (!gameControls.IsOverEditUI() && !gameControls.IsOverMenuUI() && !gameControls.menuPanel.gameObject.activeSelf)
      {
         //Edit mode object deletion controls.  Not conventional deletion.
         if (GameSpace.editMode)
         {
            // Patrol-token editing keys apply only with the ship-spawner or doppel-spawner pane
            // showing and a PatrolTokensManager selected.
            if (GameSpace.instance.gameControls.showingEditorPane == GameControls.EDITOR_PANES.SHIPSPAWNER || GameSpace.instance.gameControls.showingEditorPane == GameControls.EDITOR_PANES.DOPPELSPAWNER)
            {
               if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Backspace))
               {
                  UnitManager um = GameSpace.instance.gameControls.selectedUnit;
                  if (um is PatrolTokensManager)
                  {
                     int mouseCellX, mouseCellY;
                     gameControls.GetMouseCell(out mouseCellX, out mouseCellY);
                     foreach (PatrolCoordinateToken ss in GameSpace.instance.patrolTokens)
                     {
                        // Removes only the first token within one cell of the cursor (a 3x3
                        // block), then refreshes the display and returns, which ends input
                        // handling for this frame.
                        if (Mathf.Abs(mouseCellX - ss.gameSpaceX) <= 1 && Mathf.Abs(mouseCellY - ss.gameSpaceY) <= 1)
                        {
                           ss.DestroyToken();
                           break;
                        }
                     }
                     (um as PatrolTokensManager).ShowPatrolCoordinates();
                     return;
                  }
               }
               // Plus, keypad plus or equals adds a coordinate at the cursor cell to the selected
               // patrol manager and redraws it.
               if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Equals))
               {
                  UnitManager um = GameSpace.instance.gameControls.selectedUnit;
                  if (um is PatrolTokensManager)
                  {
                     int mouseCellX, mouseCellY;
                     gameControls.GetMouseCell(out mouseCellX, out mouseCellY);
                     ((um as PatrolTokensManager)).AddPatrolCoordinate(mouseCellX, mouseCellY);
                     ((um as PatrolTokensManager)).ShowPatrolCoordinates();
                     return;
                  }
               }
            }
            // A command module near the cursor takes priority; only when none is found is the
            // generic delete used.
            if (Input.GetKeyDown(KeyCode.Delete) && !gameControls.IsOverUI())
            {
               int mouseCellX, mouseCellY;
               gameControls.GetMouseCell(out mouseCellX, out mouseCellY);
               CommandModule cm = gameControls.GetCommandModuleNearCell(mouseCellX, mouseCellY);
               if (cm != null)
               {
                  cm.DestroyModule();
               }
               else
               {
                  gameControls.DeleteObject();
               }
            }
            // Clones the selected unit at the cursor cell and ends this frame's input handling;
            // with nothing selected the key does nothing.
            if (Input.GetKeyDown(KeyCode.C))
            {
               UnitManager um = GameSpace.instance.gameControls.selectedUnit;
               if (um != null)
               {
                  int mouseCellX, mouseCellY;
                  gameControls.GetMouseCell(out mouseCellX, out mouseCellY);
                  um.CloneUnit(mouseCellX, mouseCellY);
                  return;
               }
            }
            //Adds Energy
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
               //Works, but it's literally just a debug hotkey.
               bool negate = Input.GetKey(KeyCode.M);
               bool fill = Input.GetKey(KeyCode.N);
               bool fillNegate = negate;
               if (negate || fill)
               {
                  int mouseCellX;
                  int mouseCellY;
                  int sanityCounter = 0;
                  gameControls.GetMouseCell(out mouseCellX, out mouseCellY);
                  // The cell must lie on the grid; off-map cursors do nothing.
                  if (mouseCellX >= 0 &&
                    mouseCellY >= 0 &&
                    mouseCellX < GameSpace.GRID_WIDTH &&
                    mouseCellY < GameSpace.GRID_HEIGHT)
                  {
                     for (; sanityCounter <= 250000 && GameSpace.instance.land.InfectLand(mouseCellX, mouseCellY, fillNegate, -1); sanityCounter++)
                     {
                        // code in condition does it all
                     }
                  }
               }
            }
            //Adds Production
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
               //Works, but it's literally just a debug hotkey.
               bool defect = Input.GetKey(KeyCode.T);
               bool grow = Input.GetKey(KeyCode.R);
               bool growDefect = defect;
               if (defect || grow)
               {
                  int mouseCellX;
                  int mouseCellY;
                  int sanityCounter = 0;
                  gameControls.GetMouseCell(out mouseCellX, out mouseCellY);
                  if (mouseCellX >= 0 &&
                    mouseCellY >= 0 &&
                    mouseCellX < GameSpace.GRID_WIDTH &&
                    mouseCellY < GameSpace.GRID_HEIGHT)
                  {
                     if (growDefect)
                     {
                        for (; sanityCounter <= 250000 && GameSpace.instance.redStruc.Grow(mouseCellX, mouseCellY) != 0; sanityCounter++)
                        {
                           // code in condition does it all
                        }
                     }
                     else
                     {
                        for (; sanityCounter <= 250000 && GameSpace.instance.blueStruc.Grow(mouseCellX, mouseCellY) != 0; sanityCounter++)
                        {
                           // code in condition does it all
                        }
                     }
                  }
               }
            }
         }
         #region Waypoints
         // Mirrors the waypoint key into gameControls every frame, and the inner tests write only
         // when the state changes; other code reads waypointKeyDown instead of polling the
         // binding.
         if (ControlsManager.GetKey("Waypoint"))
         {
            if (!gameControls.waypointKeyDown)
            {
               gameControls.waypointKeyDown = true;
            }
         }
         else
         {
            if (gameControls.waypointKeyDown)
            {
               gameControls.waypointKeyDown = false;
            }
         }
         #endregion

         #region Multi Select
         // Same mirroring for the multi-select modifier, read by OnMouseMove and OnMouseDown.
         if (ControlsManager.GetKey("MultiSelect"))
         {
            if (gameControls.multiSelectKeyDown == false)
            {
               gameControls.multiSelectKeyDown = true;
            }
         }
         else
         {
            if (gameControls.multiSelectKeyDown == true)
            {
               gameControls.multiSelectKeyDown = false;
            }
         }
         #endregion

         // Key checks
         if (ControlsManager.GetKeyDown("Pause") && !GameSpace.instance.SPEED_CONTROL_DISABLED)
         {
            GameSpace.instance.paused = !GameSpace.instance.paused;
         }
         // Holding single-step fires one step on the first frame and sets a 15-frame delay. After
         // the counter runs down, the second step sets the delay to 0, so from then on a step
         // fires every frame. Releasing the key resets both values.
         if (ControlsManager.GetKey("SingleStep") && !GameSpace.instance.SPEED_CONTROL_DISABLED)
         {
            if (singleStepFireCounter <= 0)
            {
               singleStepFireCount++;
               if (singleStepFireCount == 1)
               {
                  singleStepFireCounter = 15;
               }
               else
               {
                  singleStepFireCounter = 0;
               }
               GameSpace.instance.step = true;
            }
            else if (singleStepFireCounter > 0)
            {
               singleStepFireCounter--;
            }
         }
         else if (ControlsManager.GetKeyUp("SingleStep") && !GameSpace.instance.SPEED_CONTROL_DISABLED)
         {
            singleStepFireCounter = 0;
            singleStepFireCount = 0;
         }

         // Cancel comes from its key, or from the right or middle button when that button is bound
         // to Cancels.
         if (ControlsManager.GetKeyDown("Cancel")
             || (Input.GetMouseButtonDown(1) && ControlsManager.rightClick == ControlsManager.MouseAction.Cancels)
             || (Input.GetMouseButtonDown(2) && ControlsManager.middleClick == ControlsManager.MouseAction.Cancels))
         {
            gameControls.Cancel();
         }
         if (ControlsManager.GetKeyDown("Mute"))
         {
            GameSpace.instance.gameControls.MuteButtonClicked();
         }
         // The destroy key acts on both the selected unit and all selected ships.
         if (ControlsManager.GetKeyDown("Destroy"))
         {
            GameSpace.instance.gameControls.DestroyUnit();
            GameSpace.instance.gameControls.DestroySelectedShips();
         }
         if (ControlsManager.GetKeyDown("QuickSave"))
         {
            // The save folder is keyed by heapID, or by the mission GUID when heapID is -1, and
            // every quick save goes to the same QuickSave.pf1 file, overwriting the last one.
            string dirPath = FileManager.GetSavesDir(GameSpace.heapID == -1 ? GameSpace.instance.GUID : GameSpace.heapID.ToString(), GameSpace.launchCategory, true);
            string filePath = dirPath + "QuickSave.pf1";
            SaveGameManager.SaveMission(filePath, !GameSpace.editMode);
         }
         if (ControlsManager.GetKeyDown("QuickLoad"))
         {
            string dirPath = FileManager.GetSavesDir(GameSpace.heapID == -1 ? GameSpace.instance.GUID : GameSpace.heapID.ToString(), GameSpace.launchCategory, false);
            string filePath = dirPath + "QuickSave.pf1";
            // Quick load does nothing when no quick save exists for this mission.
            if (File.Exists(filePath))
            {
               LoadingScreen.LoadGame(filePath, false, false, GameSpace.launchCategory, GameSpace.heapID);
            }
         }
      }
      // The release check sits outside the menu-UI guard, so letting go of the drag button over a
      // menu still ends a map drag.
      if ((Input.GetMouseButtonUp(1) && ControlsManager.rightClick == ControlsManager.MouseAction.MovesMap) || (Input.GetMouseButtonUp(2) && ControlsManager.middleClick == ControlsManager.MouseAction.MovesMap))
      {
         moveMapStart = new Vector3(float.MinValue, float.MinValue, float.MinValue);
      }
      if (!gameControls.IsOverMenuUI())
      {
         if ((Input.GetMouseButtonDown(1) && ControlsManager.rightClick == ControlsManager.MouseAction.MovesMap) || (Input.GetMouseButtonDown(2) && ControlsManager.middleClick == ControlsManager.MouseAction.MovesMap))
         {
            moveMapStart = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
         }

         // Presses over any EventSystem UI object are ignored, but OnMouseUp(0) always runs so
         // drag and selection state is reset even when the release is over UI.
         if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
         {
            OnMouseDown(0);
         }
         if (Input.GetMouseButtonDown(1) && !EventSystem.current.IsPointerOverGameObject())
         {
            OnMouseDown(1);
         }
         if (Input.GetMouseButtonUp(0))
         {
            OnMouseUp(0);
         }
         if (Input.GetMouseButton(0))
         {
            OnMouse(0);
         }
         if (Input.GetMouseButton(1) && !EventSystem.current.IsPointerOverGameObject())
         {
            OnMouse(1);
         }
         // Hover handling runs every frame the pointer is off menu UI, after any press or release
         // handlers have run.
         OnMouseMove();

      }
      if (!gameControls.strucPanel.activeSelf && !gameControls.terraformPanel.activeSelf)
      {
         if (moveMapStart.x != float.MinValue)
         {
            // The camera moves by the opposite of the cursor's offset from the anchor, which keeps
            // the grabbed world point under the cursor; since the camera then moves, next frame's
            // difference measures only new mouse motion.
            Vector3 diff = mainCamera.ScreenToWorldPoint(Input.mousePosition) - moveMapStart;
            Vector3 integerDiff = new Vector3((int)diff.x, (int)diff.y, diff.z);
            MoveMap(mainCamera.transform.localPosition - integerDiff);
         }
      }
   }

   /// <summary>
   /// Public entry for setting the camera centre: it truncates to whole units, keeps the camera's
   /// z, and clamps through EnsurePan.
   /// </summary>
   public void MoveMap(Vector3 position)
   {
      mainCamera.transform.position = EnsurePan(new Vector3((int)position.x, (int)position.y, mainCamera.transform.position.z), float.MinValue);
   }

   /// <summary>
   /// Runs every frame while not over menu UI. It updates the cell history, drags editor objects,
   /// and then positions whichever ghost or marker is active. Several branches return early, so
   /// only the first matching placement mode gets the update.
   /// </summary>
   void OnMouseMove()
   {
      lastMouseMoveCellX = mouseMoveCellX;
      lastMouseMoveCellY = mouseMoveCellY;

      int cellX, cellY;
      gameControls.GetMouseCell(out cellX, out cellY);
      mouseMoveCellX = cellX;
      mouseMoveCellY = cellY;

      Vector3 mousePos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);

      // if we're currently dragging a selection area, update it here
      if (selectionBoxStart.x >= 0.0f)
      {
         GameSpace.instance.selectionBox.endLoc = mousePos;
      }
      // assist with positioning mouse over move location
      if (cellX != lastMouseMoveCellX || cellY != lastMouseMoveCellY)
      {
         if (gameControls.selectedWaypoints.Count > 0 && !gameControls.multiSelectKeyDown)
         {
            gameControls.PositionWaypoints(cellX, cellY);
            return;
         }
      }

      if (emitterControlPanel != null)
      {
         emitterControlPanel.SetMouseLocation(mousePos);
      }
      if (grabbedPatrolToken != null)
      {
         grabbedPatrolToken.SetLocation(cellX, cellY);
      }
      // Edit-mode drag of a selected unit: adding the grab offset to the cursor keeps the same
      // spot of the unit under the mouse. The result is snapped to the centre of a cell.
      if (GameSpace.editMode && mouseDownOnUnitSelect && gameControls.selectedUnit != null)
      {
         cellX = (int)((mousePos.x + gameControls.initialUnitSelectClickDelta.x) / GameSpace.GRID_SIZE);
         cellY = (int)((mousePos.y + gameControls.initialUnitSelectClickDelta.y) / GameSpace.GRID_SIZE);
         gameControls.selectedUnit.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, gameControls.selectedUnit.transform.position.z);
         if (gameControls.selectedUnit.createFootprint)
         {
            // Footprints are redeployed only when the unit's game-space cell differs from its last
            // one, not on every frame of the drag.
            if (gameControls.selectedUnit.gameSpaceX != gameControls.selectedUnit.lastGameSpaceX ||
                gameControls.selectedUnit.gameSpaceY != gameControls.selectedUnit.lastGameSpaceY)
            {
               gameControls.selectedUnit.DeployFootprint(true);
            }
         }
         if (gameControls.selectedUnit is LandUnitManager)
         {
            LandUnitManager lum = gameControls.selectedUnit as LandUnitManager;
            if (lum.createLandFootprint)
            {
               if (gameControls.selectedUnit.gameSpaceX != gameControls.selectedUnit.lastGameSpaceX ||
                   gameControls.selectedUnit.gameSpaceY != gameControls.selectedUnit.lastGameSpaceY)
               {
                  lum.DeployLandFootprint(true);
               }
            }
         }
      }
      else if (GameSpace.editMode && mouseDownOnShipSelect && gameControls.selectedModule != null)
      {
         cellX = (int)((mousePos.x + gameControls.initialShipSelectClickDelta.x) / GameSpace.GRID_SIZE);
         cellY = (int)((mousePos.y + gameControls.initialShipSelectClickDelta.y) / GameSpace.GRID_SIZE);
         gameControls.selectedModule.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, gameControls.selectedModule.transform.position.z);
         (gameControls.selectedModule as CommandModule).footprintDeployer.DeployFootprint(gameControls.selectedModule.transform.position, gameControls.selectedModule.transform.eulerAngles);
         (gameControls.selectedModule as CommandModule).shipPlan.UpdateHullSections(gameControls.selectedModule as CommandModule);
         if ((gameControls.selectedModule as CommandModule).shipPlan.modules != null)
         {
            foreach (ShipPlan.ModulePlan mp in (gameControls.selectedModule as CommandModule).shipPlan.modules)
            {
               Module module = (gameControls.selectedModule as CommandModule).shipPlan.GetModule(mp, gameControls.selectedModule as CommandModule);
               if (module != null)
               {
                  module.SetLocationAndRotation();
               }
            }
         }
      }
      else
      {
         // assist with positioning mouse over move location
         if (cellX != lastMouseMoveCellX || cellY != lastMouseMoveCellY)
         {
            if (gameControls.selectedLandUnits.Count > 0 && !gameControls.multiSelectKeyDown)
            {
               gameControls.PositionLandUnitGhosts(cellX, cellY);
               return;
            }
         }
      }

      // assist with positioning mouse over move location
      if (gameControls.telepadDeployerObject.activeSelf)
      {
         gameControls.telepadDeployerObject.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, gameControls.telepadDeployerObject.transform.position.z);
         return;
      }
      if (gameControls.chooseEmergentRallyPoint)
      {
         gameControls.newEmergentRallyPointPosition = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, GameSpace.instance.targetPoint.transform.position.z);
         return;
      }
      if (gameControls.setTargetPoint)
      {
         GameSpace.instance.targetPoint.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, GameSpace.instance.targetPoint.transform.position.z);
         return;
      }
      // The paint brush outline follows the cursor in any painting mode and is drawn at z = -10.
      if (gameControls.editFields || gameControls.editTerrain || gameControls.editLand || gameControls.editStruc || gameControls.editTerraform)
      {
         GameSpace.instance.paintRectangle.transform.position = new Vector3((float)(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), (float)(cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF), -10);
      }
      if (gameControls.pieceGhost != null)
      {
         float pixelCellX, pixelCellY;
         gameControls.GetMousePieceCellCenter(out pixelCellX, out pixelCellY);
         gameControls.pieceGhost.transform.position = new Vector3(pixelCellX,pixelCellY);
      }
      if (gameControls.unitGhost != null)
      {
         gameControls.unitGhost.transform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2);// update range circle position when placing emergent spawner
         gameControls.unitGhost.UpdateLegalStatus();
      }

      if (gameControls.buildShipType != null)
      {
         // Until the build press, the ghost tracks the cursor cell; after the press, it stays on
         // the press cell and only its angle changes through drag-to-aim.
         if (gameControls.buildShipDownX == -1)
         {
            gameControls.shipBuildGhost.offsetTransform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
         }
         else
         {
            //update range
         }
         //check if angle changed
         if (gameControls.shipBuildGhost.transform.position != lastShipBuildGhostPosition || gameControls.shipBuildGhost.transform.eulerAngles != lastShipBuildGhostRotation)
         {
            lastShipBuildGhostPosition = gameControls.shipBuildGhost.transform.position;
            lastShipBuildGhostRotation = gameControls.shipBuildGhost.transform.eulerAngles;
            gameControls.shipBuildGhost.SetValidLocationColor();
         }
      }
      if (GameSpace.instance.selectedShips.Count > 0)
      {
         // if mouse-based ship move angle not in progress, then turn ship state to follow mouse
         if (gameControls.moveShipDownX == -1)
         {
            bool slideModifier = ControlsManager.GetKey("SlideShip");
            bool ctrlOnly = false;// Don't use this branch anymore
            if (ctrlOnly)
            {
               gameControls.manualRotateShip = true;
               foreach (CommandModule cm in GameSpace.instance.selectedShips)
               {
                  if (cm.enemy)
                  {
                     continue;
                  }
                  // moving by mouse, not grid, then
                  float dx = mousePos.x - cm.shipGhost.offsetTransform.position.x;
                  float dy = mousePos.y - cm.shipGhost.offsetTransform.position.y;
                  float angle = Mathf.Atan2(dy, dx);
                  cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, angle * Mathf.Rad2Deg);
                  cm.shipGhost.SetValidLocationColor(cm, new List<object>(GameSpace.instance.selectedShips.ToArray()));
               }
            }
            else
            {
               // in grid mode
               float angle = float.MinValue;
               int modsinspace = 0;
               foreach (CommandModule cm in GameSpace.instance.selectedShips)
               {
                  if (cm.enemy)
                  {
                     continue;
                  }
                  if (gameControls.manualRotateShip)
                  {
                     if (modsinspace == 0)
                     {
                        angle = cm.shipGhost.offsetTransform.eulerAngles.z * Mathf.Deg2Rad;
                     }
                     else
                     {
                        cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, angle*Mathf.Rad2Deg);
                     }
                  }
                  else if (slideModifier)
                  {
                     cm.shipGhost.offsetTransform.eulerAngles = cm.transform.eulerAngles;
                  }
                  else if (modsinspace == 0)
                  {
                     // The first ship faces the cursor only when the cursor's cell centre is more
                     // than AUTO_SLIDE_DIST away. A ship at (0,0) with the cursor at (30,40) is
                     // exactly 50 away and keeps its angle. At (60,80) it is 100 away and turns to
                     // atan2(80,60), about 53.13 degrees.
                     Vector3 posdiff = (new Vector3(mouseMoveCellX*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,mouseMoveCellY*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF,0) - cm.offsetTransform.position);
                     if (Mathf.Sqrt(posdiff.x * posdiff.x + posdiff.y * posdiff.y) > AUTO_SLIDE_DIST)
                     {
                        angle = Mathf.Atan2(posdiff.y, posdiff.x);
                        cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0,0,angle*Mathf.Rad2Deg);
                     }
                     else
                     {
                        angle = cm.shipGhost.offsetTransform.eulerAngles.z*Mathf.Deg2Rad;
                        cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0,0,angle*Mathf.Rad2Deg);
                     }
                  }
                  else
                  {
                     cm.shipGhost.offsetTransform.eulerAngles = new Vector3(0, 0, angle*Mathf.Rad2Deg);
                  }
                  modsinspace++;
               }
               // Ghosts are parked first and coloured afterwards, because each ghost's validity
               // depends on where the others ended up.
               ParkShipGhosts(cellX, cellY);
               foreach (CommandModule cm in GameSpace.instance.selectedShips)
               {
                  if (cm.enemy)
                  {
                     continue;
                  }
                  cm.shipGhost.SetValidLocationColor(cm, new List<object>(GameSpace.instance.selectedShips.ToArray()));
               }
            }
         }
      }
      else
      {
         // With no ships selected, hovering shows information for what is under the cursor, but
         // only while the cursor is inside the screen rectangle.
         Rect rect = new Rect(0.01f,0.01f,Screen.width - 0.01f,Screen.height - 0.01f);
         if (rect.Contains(Input.mousePosition))
         {
            CommandModule cm = gameControls.GetCommandModuleNearCell(cellX, cellY);
            if (cm != null)
            {
               // Any command module near the cell shows its range indicators; only friendly ones
               // also show paths and highlight their build button.
               cm.moduleRangeIndicators.Show();
            }
            if (cm != null && !cm.enemy)
            {
               cm.ShowPaths();
               if (cm.buildShipButton != null)
               {
                  cm.buildShipButton.ShowHilight();
               }
            }
            foreach (EnergyMine em in GameSpace.instance.energyMines)
            {
               // Mines and omnis react when the cursor is within one cell of their game-space
               // position, a 3x3 block.
               if (Mathf.Abs(cellX - em.gameSpaceX) <= 1 && Mathf.Abs(cellY - em.gameSpaceY) <= 1)
               {
                  em.ShowPaths();
               }
            }
            foreach (LandEnergyMine lem in GameSpace.instance.landEnergyMines)
            {
               if (Mathf.Abs(cellX - lem.gameSpaceX) <= 1 && Mathf.Abs(cellY - lem.gameSpaceY) <= 1)
               {
                  lem.ShowPaths();
               }
            }
            foreach (LandOmni lo in GameSpace.instance.landOmnis)
            {
               if (Mathf.Abs(cellX - lo.gameSpaceX) <= 1 && Mathf.Abs(cellY - lo.gameSpaceY) <= 1)
               {
                  lo.omniRangeIndicator.Show();
               }
            }
         }
      }
   }

   /// <summary>
   /// Double click selects a group: first nearby command modules, then, if no ships are selected,
   /// the unit under the cursor and same-named units near it. It does nothing while unit control is
   /// disabled, in any painting mode, or while placing a ship.
   /// </summary>
   void OnDoubleClickMouseDown()
   {
      int cellX, cellY;
      gameControls.GetMouseCell(out cellX, out cellY);

      // get world space cursor position in addition to the cell grid
      Vector3 mousePos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);
      //for adding things to the select box via clicking on units
      Vector3 mousePosOnCanvas = GameSpace.instance.flatCanvasCamera.ScreenToViewportPoint(Input.mousePosition);

      if (GameSpace.instance.UNIT_CONTROL_DISABLED ||
          gameControls.editFields ||
          gameControls.editTerrain ||
          gameControls.editLand ||
          gameControls.editStruc||
          gameControls.editTerraform ||
          gameControls.buildShipType != null)
      {
         return;
      }

      // select all command modules close to this click location
      int nearbyCheckRadius = 30;
      // Command modules are swept only when no unit or land unit is selected; any unselected,
      // selectable module whose cell is strictly within 30 cells (squared distance under 900) is
      // selected.
      if (GameSpace.instance.gameControls.selectedUnit == null &&
          GameSpace.instance.gameControls.selectedLandUnits.Count == 0)
      {
         bool didOne = false;
         foreach (CommandModule cm in GameSpace.instance.commandModules)
         {
            if (cm.selected || !cm.selectable)
               continue;
            int dx = cm.cellX - cellX;
            int dy = cm.cellY - cellY;
            int distSquared = dx * dx + dy * dy;
            if (distSquared < nearbyCheckRadius * nearbyCheckRadius)
            {
               cm.selected = true;
               didOne = true;
            }
         }
         // if selecting command modules, unselect all units
         if (didOne)
         {
            foreach (UnitManager um in GameSpace.instance.units)
            {
               if (um.selected)
               {
                  um.selected = false;
               }
            }
         }
      }
      // Units are considered only when selectedShips is empty at this point; the first selectable
      // unit whose footprint covers the cursor cell is selected and used as the seed.
      if (GameSpace.instance.selectedShips.Count == 0)
      {
         // select all units if doing a left click
         UnitManager clickedUnit = null;
         foreach (UnitManager um in GameSpace.instance.units)
         {
            if (um is CommonUnit && (um as CommonUnit).screenMode)
            {
               continue;
            }
            int halfWidth = um.WIDTH / 2;
            int halfHeight = um.HEIGHT / 2;
            if (um.selectable && Mathf.Abs(cellX - um.gameSpaceX) <= halfWidth && Mathf.Abs(cellY - um.gameSpaceY) <= halfHeight)
            {
               um.selected = true;
               clickedUnit = um;
               break;
            }
         }
         if (clickedUnit != null)
         {
            SelectNearby(clickedUnit);
         }
      }
   }
   #region Action: OnMouseDown


   /// <summary>
   /// Spreads the clicked unit's current selected state to every unit with the same GameObject name
   /// strictly within r cells (default 15, so squared distance under 225). This includes the
   /// clicked unit itself, so a deselected seed deselects its neighbours instead.
   /// </summary>
   public void SelectNearby(UnitManager clickedUnit, int r = 15)
   {
      int nearbyCheckRadius = r;
      int nearbyCheckRadiusSquared = nearbyCheckRadius * nearbyCheckRadius;

      string nameType = clickedUnit.gameObject.name;
      bool playerSelectable = clickedUnit.selected;
      //select all units close to this click location
      foreach (UnitManager um in GameSpace.instance.units)
      {
         if (um != null && um.name == nameType)
         {
            if (um is CommonUnit && (um as CommonUnit).screenMode)
            {
               continue;
            }
            int dx = um.gameSpaceX - clickedUnit.gameSpaceX;
            int dy = um.gameSpaceY - clickedUnit.gameSpaceY;
            int distSquared = dx * dx + dy * dy;
            if (distSquared < nearbyCheckRadiusSquared)
            {
               um.selected = playerSelectable;
            }
         }
      }
   }

   /// <summary>
   /// Two passes: first collect the exact runtime types of all selected units, then select every
   /// unselected unit of one of those types. Subclasses do not match because Type.Equals compares
   /// exact types, and screen-mode CommonUnits are never added.
   /// </summary>
   public void SelectSimilarUnits()
   {
      HashSet<System.Type> selectedTypes = new HashSet<System.Type>();
      // get all of the types that are currently selected
      foreach (UnitManager um in GameSpace.instance.units)
      {
         if (um != null && um.selected)
         {
            selectedTypes.Add(um.GetType());
         }
      }
      // then go through the list and select the units that match any of the selected types and aren't currently selected
      foreach(Type type in selectedTypes)
      {
         foreach(UnitManager um in GameSpace.instance.units)
         {
            if (um != null && !um.selected && type.Equals(um.GetType()))
            {
               if (um is CommonUnit && (um as CommonUnit).screenMode)
               {
                  continue;
               }
               um.selected = true;
            }
         }
      }
   }
   /// <summary>
   /// Left-press handler built as a priority chain: each case that consumes the click returns, so
   /// the order of the checks decides what a click does. Any button other than left, or a press
   /// over UI, is ignored.
   /// </summary>
   void OnMouseDown(int button)
   {
      if (gameControls.IsOverUI())
      {
         return;
      }

      if (button != 0)
      {
         return;
      }

      // A press that clears selected waypoints does nothing else.
      if (gameControls.UnselectAllWaypoints())
      {
         return;
      }

      int cellX, cellY;
      gameControls.GetMouseCell(out cellX, out cellY);

      // get world space cursor position in addition to the cell grid
      Vector3 mousePos = GameSpace.instance.mainCamera.ScreenToWorldPoint(Input.mousePosition);

      // While an emitter control panel is open, every left press sets its direction and nothing
      // else happens.
      if (emitterControlPanel != null)
      {
         emitterControlPanel.ApplyDirection(mousePos);
         return;
      }

      // A second press within 0.2 s that lands on the cell stored as lastMouseMoveCell counts as a
      // double click, so pressing while the cursor is crossing cells does not.
      if (Time.time - doubleClickStart < 0.2f && (cellX == lastMouseMoveCellX && cellY == lastMouseMoveCellY))
      {
         OnDoubleClickMouseDown();
         return;
      }
      else
      {
         doubleClickStart = Time.time;
      }

      // if we're trying to deploy a payload from the pad deployer object
      if (gameControls.telepadDeployerObject.activeSelf)
      {
         gameControls.telepadDeployerObject.GetComponent<TelepadDeployer>().DeployPayload(cellX, cellY);
         return;
      }

      // if we're trying to set a target point, then we don't treat this input as anything else
      if (gameControls.setTargetPoint)
      {
         return;
      }

      if (gameControls.chooseEmergentRallyPoint)
      {
         return;
      }

      // if we're trying to build a command module down
      if (gameControls.buildShipType != null)
      {
         gameControls.buildShipDownX = cellX;
         gameControls.buildShipDownY = cellY;
         gameControls.shipBuildGhost.offsetTransform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF);
         gameControls.shipBuildGhost.SetValidLocationColor();
         return;
      }

      // Places one unit per click of the type named by buildUnitType, but only while a unit ghost
      // exists. A name not listed below places nothing yet still consumes the click.
      if (gameControls.buildUnitType != null)
      {
         if (gameControls.unitGhost != null)
         {
            if (gameControls.buildUnitType == "CommonUnit")
            {
               gameControls.CreateCommonUnit();
            }
            else if (gameControls.buildUnitType == "Doppel")
            {
               gameControls.CreateDoppel();
            }
            else if (gameControls.buildUnitType == "Emitter")
            {
               gameControls.CreateEmitter();
            }
            else if (gameControls.buildUnitType == "Progenitor")
            {
               gameControls.CreateProgenitor();
            }
            else if (gameControls.buildUnitType == "MireSpawner")
            {
               gameControls.CreateMireSpawner();
            }
            else if (gameControls.buildUnitType == "TiconParticleBurst")
            {
               gameControls.CreateTiconParticleBurst();
            }
            else if (gameControls.buildUnitType == "TiconGun")
            {
               gameControls.CreateTiconGun();
            }
            else if (gameControls.buildUnitType == "DoppelSpawner")
            {
               gameControls.CreateDoppelSpawner();
            }
            else if (gameControls.buildUnitType == "StunnerSpawner")
            {
               gameControls.CreateStunnerSpawner();
            }
            else if (gameControls.buildUnitType == "ShipSpawner")
            {
               gameControls.CreateShipSpawner();
            }
            else if (gameControls.buildUnitType == "EnergySource")
            {
               gameControls.CreateEnergySource();
            }
            else if (gameControls.buildUnitType == "EnergyMine")
            {
               gameControls.CreateEnergyMine();
            }
            else if (gameControls.buildUnitType == "Pickup")
            {
               gameControls.CreatePickup();
            }
            else if (gameControls.buildUnitType == "ShipPickup")
            {
               gameControls.CreateShipPickup();
            }
            else if (gameControls.buildUnitType == "OmniPickup")
            {
               gameControls.CreateOmniPickup();
            }
            else if (gameControls.buildUnitType == "InfoPickup")
            {
               gameControls.CreateInfoPickup();
            }
            else if (gameControls.buildUnitType == "ModulePickup")
            {
               gameControls.CreateModulePickup();
            }
            else if (gameControls.buildUnitType == "AmpGem")
            {
               gameControls.CreateAmpGem();
            }
            else if (gameControls.buildUnitType == "TechGem")
            {
               gameControls.CreateTechGem();
            }
            else if (gameControls.buildUnitType == "AmpGemFactory")
            {
               gameControls.CreateAmpGemFactory();
            }
            else if (gameControls.buildUnitType == "Totem")
            {
               gameControls.CreateTotem();
            }
            else if (gameControls.buildUnitType == "PhasicMine")
            {
               gameControls.CreatePhasicMine();
            }
            else if (gameControls.buildUnitType == "TelepadStructure")
            {
               gameControls.CreateTelepadStructure();
            }
            else if (gameControls.buildUnitType == "Range")
            {
               gameControls.CreateRangeStructure();
            }
            else if (gameControls.buildUnitType == "EnergyCompression")
            {
               gameControls.CreateEnergyCompressionStructure();
            }
            else if (gameControls.buildUnitType == "Phalanx")
            {
               gameControls.CreatePhalanxStructure();
            }
            else if (gameControls.buildUnitType == "ProductionAmp")
            {
               gameControls.CreateProductionAmpStructure();
            }
            else if (gameControls.buildUnitType == "LandEnergySource")
            {
               gameControls.CreateLandEnergySource();
            }
            else if (gameControls.buildUnitType == "LandEnergyMine")
            {
               gameControls.CreateLandEnergyMine();
            }
            else if (gameControls.buildUnitType == "LandEnergyPod")
            {
               gameControls.CreateLandEnergyPod();
            }
            else if (gameControls.buildUnitType == "StrucNode")
            {
               gameControls.CreateStrucNode();
            }
         }
         return;
      }

      // if we're trying to drag land units
      if (!GameSpace.instance.UNIT_CONTROL_DISABLED && !gameControls.multiSelectKeyDown 
          && gameControls.selectedLandUnits.Count > 0)
      {
         bool waypointKey = ControlsManager.GetKey("Waypoint");
         List<LandUnitManager> landUnitsToUnselect = new List<LandUnitManager>();
         foreach (LandUnitManager lum in gameControls.selectedLandUnits)
         {
            if (lum.IsMovableLandUnit() && lum.tempMoveTarget != null)
            {
               bool canMove = lum.LandMoveTo(lum.tempMoveTarget.cellX, lum.tempMoveTarget.cellY, waypointKey);
               if (!waypointKey && canMove)
               {
                  landUnitsToUnselect.Add(lum);
               }
            }
         }
         // Deselection is deferred to a second loop because setting selected may change
         // selectedLandUnits while it is being enumerated.
         foreach (LandUnitManager lum in landUnitsToUnselect)
         {
            lum.selected = false;
         }
         return;
      }

      // if click is on a patrol coordinate token, grab that token
      if (!GameSpace.instance.UNIT_CONTROL_DISABLED && !gameControls.editFields && !gameControls.editTerrain && 
          !gameControls.editLand && !gameControls.editStruc && !gameControls.editTerraform)
      {
         // Grabbing a patrol token (within one cell) takes priority over selection; OnMouseMove
         // then drags it until release.
         foreach(PatrolCoordinateToken pct in GameSpace.instance.patrolTokens)
         {
            if (Mathf.Abs(cellX - pct.gameSpaceX) <= 1 && Mathf.Abs(cellY - pct.gameSpaceY) <= 1)
            {
               grabbedPatrolToken = pct;
               return;
            }
         }
      }
      // In edit mode, pressing on a command module records the offset from the cursor to its
      // centre for dragging. This does not return, so the selection logic below still runs on the
      // same press.
      if (GameSpace.editMode && !gameControls.editFields && !gameControls.editTerrain &&
          !gameControls.editLand && !gameControls.editStruc && !gameControls.editTerraform &&
          gameControls.selectedLandUnits.Count == 0)
      {
         CommandModule cm = gameControls.GetCommandModuleNearCell(cellX, cellY);
         if (cm != null)
         {
            mouseDownOnShipSelect = true;
            gameControls.initialShipSelectClickDelta = new Vector2(cm.transform.position.x - mousePos.x, cm.transform.position.y - mousePos.y);
         }
      }

      // if we're trying to select a command module, but not enough other stuff is selected
      // select the command module and we're done here
      if (!GameSpace.instance.UNIT_CONTROL_DISABLED &&
          !gameControls.editFields &&
          !gameControls.editTerrain &&
          !gameControls.editLand &&
          !gameControls.editStruc &&
          !gameControls.editTerraform &&
          gameControls.selectedLandUnits.Count == 0)
      {
         // A module is picked only when no ships are selected or multi-select is held; enemy
         // modules can be selected, but only friendly ones get their ghost reset onto the ship.
         if (GameSpace.instance.selectedShips.Count == 0 || ControlsManager.GetKey("MultiSelect"))
         {
            CommandModule cm = gameControls.GetCommandModuleNearCell(cellX, cellY);
            if (cm != null && !cm.selected && cm.selectable)
            {
               cm.selected = true;
               if (!cm.enemy)
               {
                  if (!cm.IsMoving())
                  {
                     gameControls.initialShipSelectClick = new Vector2(mousePos.x, mousePos.y);
                  }
                  cm.shipGhost.transform.position = cm.transform.position;
                  cm.shipGhost.transform.rotation = cm.transform.rotation;
               }
               //Prevents unit selection when picking up (+selecting) a command module to prevent bugs downstream.
               foreach (UnitManager um in GameSpace.instance.units)
               {
                  if (um.selected)
                  {
                     um.selected = false;
                  }
               }
               return;
            }
         }
      }

      // Clicking on a land unit's queued move target selects every such target within the unit's
      // half-footprint of the cursor, not just the first, and skips unit selection.
      if (!GameSpace.instance.UNIT_CONTROL_DISABLED &&
          !gameControls.editFields &&
          !gameControls.editTerrain &&
          !gameControls.editLand &&
          !gameControls.editStruc &&
          !gameControls.editTerraform &&
          GameSpace.instance.selectedShips.Count == 0)
      {
         // see if we clicked on a land unit's move waypoint
         bool foundWaypoint = false;
         foreach (LandUnitManager lum in GameSpace.instance.landUnits)
         {
            if (lum.landMoveTargets != null && lum.landMoveTargets.Count > 0)
            {
               int halfWidth = lum.WIDTH / 2;
               int halfHeight = lum.HEIGHT / 2;
               foreach (LandUnitManager.MoveTarget mt in lum.landMoveTargets)
               {
                  if (Mathf.Abs(cellX - mt.cellX) <= halfWidth && Mathf.Abs(cellY - mt.cellY) <= halfHeight)
                  {
                     gameControls.AddSelectedWaypoint(mt);
                     foundWaypoint = true;
                  }
               }
            }
         }
         if (foundWaypoint) // a waypoint takes precedence over unit selection
         {
            return;
         }
      }

      if (!GameSpace.instance.UNIT_CONTROL_DISABLED &&
          !gameControls.editFields &&
          !gameControls.editTerrain &&
          !gameControls.editLand &&
          !gameControls.editStruc &&
          !gameControls.editTerraform &&
          GameSpace.instance.selectedShips.Count == 0)
      {
         // see if we're selecting a patrol state unit instead of doing anything else
         foreach (UnitManager um in GameSpace.instance.units)
         {
            if (um is CommonUnit && (um as CommonUnit).screenMode)
            {
               continue;
            }
            int halfWidth = um.WIDTH / 2;
            int halfHeight = um.HEIGHT / 2;
            // Selection toggles, so clicking a selected unit deselects it; without multi-select
            // the previous unit and land-unit selections are cleared first.
            if (um.selectable && Mathf.Abs(cellX - um.gameSpaceX) <= halfWidth && Mathf.Abs(cellY - um.gameSpaceY) <= halfHeight)
            {
               // Do not toggle pickup selection on energy mine.
               if (!GameSpace.editMode && um is EnergySource && (um as EnergySource).energyMine != null &&
                   (um as EnergySource).energyMine.gameSpaceX == um.gameSpaceX && (um as EnergySource).energyMine.gameSpaceY == um.gameSpaceY)
               {
                  continue;
               }
               if (um is LandEnergySource && (um as LandEnergySource).landEnergyMine != null &&
                   (um as LandEnergySource).landEnergyMine.gameSpaceX == um.gameSpaceX && (um as LandEnergySource).landEnergyMine.gameSpaceY == um.gameSpaceY)
               {
                  continue;
               }
               if (!gameControls.multiSelectKeyDown)
               {
                  if (gameControls.selectedUnit != null)
                  {
                     gameControls.selectedUnit.selected = false;
                  }
                  gameControls.UnselectAllLandUnits();
               }
               um.selected = !um.selected;
               mouseDownOnUnitSelect = true;
               // Stores the offset from the cursor to the unit centre so an edit-mode drag keeps
               // the same grab point.
               gameControls.initialUnitSelectClickDelta = new Vector2(um.transform.position.x - mousePos.x, um.transform.position.y - mousePos.y);
               return;
            }
         }
      }
      // Piece destruction removes the attachment if there is one, otherwise the piece itself; the
      // piece grid is flat, indexed x + y * PIECE_GRIDWIDTH.
      if (gameControls.destroyPiece)
      {
         int pieceCellX, pieceCellY;
         gameControls.GetMousePieceCell(out pieceCellX, out pieceCellY);
         // return early if it's invalid
         if (pieceCellX < 0 || pieceCellY < 0 || pieceCellX >= GameSpace.PIECE_GRIDWIDTH || pieceCellY >= GameSpace.PIECE_GRIDHEIGHT)
         {
            return;
         }

         Piece piece = GameSpace.instance.pieceGrid[pieceCellX + pieceCellY * GameSpace.PIECE_GRIDWIDTH];
         if (piece != null)
         {
            if (piece.attachment != null)
            {
               piece.attachment.DestroyAttachment();
            }
            else
            {
               piece.DestroyPiece();
            }
         }
         return;
      }

      // With ships selected, a press only records the move pivot; ghost placement and the actual
      // move happen in HandleInput and OnMouseUp.
      if (GameSpace.instance.selectedShips.Count > 0)
      {
         gameControls.moveShipDownX = cellX;
         gameControls.moveShipDownY = cellY;
         return;
      }
      if(!GameSpace.instance.UNIT_CONTROL_DISABLED &&
         !gameControls.editFields &&
         !gameControls.editTerrain &&
         !gameControls.editLand &&
         !gameControls.editStruc &&
         !gameControls.editTerraform &&
         GameSpace.instance.selectedShips.Count == 0 &&
         gameControls.selectedLandUnits.Count == 0)
      {
         // Nothing else claimed the press, so a drag-select box starts at the cursor's world
         // point.
         selectionBoxStart = mousePos;
      }
   }

   #endregion

   #region Action: OnMouseUp

   /// <summary>
   /// Normalises the box corners so the drag can go in any direction. It then selects unselected,
   /// selectable, friendly command modules whose position lies inside the box, edges included. Only
   /// when none were picked does it try land omnis, using their cell centres and a 1-unit
   /// allowance.
   /// </summary>
   bool DragSelect()
   {
      float minx, maxx;
      if (GameSpace.instance.selectionBox.startLoc.x < GameSpace.instance.selectionBox.endLoc.x)
      {
         minx = GameSpace.instance.selectionBox.startLoc.x;
         maxx = GameSpace.instance.selectionBox.endLoc.x;
      }
      else
      {
         maxx = GameSpace.instance.selectionBox.startLoc.x;
         minx = GameSpace.instance.selectionBox.endLoc.x;
      }
      float miny, maxy;
      if (GameSpace.instance.selectionBox.startLoc.y < GameSpace.instance.selectionBox.endLoc.y)
      {
         miny = GameSpace.instance.selectionBox.startLoc.y;
         maxy = GameSpace.instance.selectionBox.endLoc.y;
      }
      else
      {
         maxy = GameSpace.instance.selectionBox.startLoc.y;
         miny = GameSpace.instance.selectionBox.endLoc.y;
      }
      bool selectedSomething = false;
      foreach (CommandModule cm in GameSpace.instance.commandModules)
      {
         if (!cm.enemy && !cm.selected && cm.selectable)
         {
            if (cm.offsetTransform.position.x >= minx &&
                cm.offsetTransform.position.x <= maxx &&
                cm.offsetTransform.position.y >= miny &&
                cm.offsetTransform.position.y <= maxy)
            {
               cm.selected = true;
               selectedSomething = true;
            }
         }
      }

      // if it didn't select any command modules, then select other things instead
      if (!selectedSomething)
      {
         foreach (LandUnitManager lum in GameSpace.instance.landUnits)
         {
            if (!(lum is LandOmni))
            {
               continue;
            }
            float centerx = lum.gameSpaceX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;
            float centery = lum.gameSpaceY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF;

            // buffering so that it makes allowances for 1 pixel differences in unit/command module placement
            if (!lum.enemy && !lum.selected && centerx >= minx - 1 &&
                            centerx <= maxx + 1 &&
                            centery >= miny - 1 &&
                            centery <= maxy + 1)
            {
               lum.selected = true;
               selectedSomething = true;
            }
         }
      }

      // at this point, see if if selected anything. if this is false, we'll clear the selection box in OnMouseUp, but otherwise we return and let it stay
      return selectedSomething;
   }

   /// <summary>
   /// Release handler. The drag flags are cleared first so an edit-mode drag ends even when the
   /// release is over UI. A finished drag-select that picked something ends the handling; otherwise
   /// the release falls through as a plain click.
   /// </summary>
   void OnMouseUp(int button)
   {
      mouseDownOnUnitSelect = false;
      mouseDownOnShipSelect = false;

      if (selectionBoxStart.x >= 0.0f)
      {
         // if true, we did something with drag select, exit early here
         bool draggedSomething = DragSelect();

         // The box is always closed on release, whether or not it selected anything.
         selectionBoxStart = new Vector3(-1.0f, -1.0f, 0.0f);
         if (draggedSomething)
         {
            return;
         }
      }

      // if we're doing patrol state token stuff, clear the token here
      if (grabbedPatrolToken != null)
      {
         grabbedPatrolToken = null;
         return;
      }

      if (gameControls.IsOverUI())
      {
         return;
      }

      if (button != 0)
      {
         return;
      }

      int cellX, cellY;
      gameControls.GetMouseCell(out cellX, out cellY);
      // The rally point is stored as a flat cell index, x + y * GRID_WIDTH; cell (3, 2) becomes 3
      // + 2 * GRID_WIDTH.
      if (gameControls.chooseEmergentRallyPoint)
      {
         int index;
         int pieceCellX, pieceCellY;
         gameControls.GetMouseCell(out pieceCellX, out pieceCellY);
         index = pieceCellX + pieceCellY * GameSpace.GRID_WIDTH;

         GameSpace.instance.blueEmergentManualRallyPoint = index;

         gameControls.chooseEmergentRallyPoint = false;

         return;
      }
      // if we were setting a target point, then set it here
      if (gameControls.setTargetPoint)
      {
         // Target point is written straight into gameControls' field point coordinates, and the
         // mode ends after this one click.
         gameControls.GetMouseCell(out gameControls.fieldPointX, out gameControls.fieldPointY);
         gameControls.setTargetPoint = false;
         return;
      }

      // this has been added to prevent chaining bug
      gameControls.lastFollowFieldX = int.MinValue;
      gameControls.lastFollowFieldY = int.MinValue;

      // potentially build a command module here
      if (gameControls.buildShipDownX != -1)
      {
         if (gameControls.shipBuildGhost.IsValidLocation())
         {
            CommandModule cm = null;
            ShipPlan shipPlan = ShipPlan.CreateShipPlan(gameControls.buildShipType);

            // ERROR MESSAGE HERE TO DIAGNOSE FORGOTTEN BUILD SHIP TYPES
            if (shipPlan == null)
            {
               Debug.Log("FORGOT TO ADD SHIPTYPE to InputManager.cs!");
            }

            if (shipPlan != null)
            {
               // copy stuff from build ship button if it exists
               if (gameControls.buildShipButton != null)
               {
                  shipPlan.hullPlan = gameControls.buildShipButton.hullPlan;
                  shipPlan.commandModuleX = gameControls.buildShipButton.commandModuleLoc.x + 1;
                  shipPlan.commandModuleY = gameControls.buildShipButton.commandModuleLoc.y + 1;
                  shipPlan.customTexture = gameControls.buildShipButton.customTexture;
                  shipPlan.customBumpMapTexture = gameControls.buildShipButton.customBumpMapTexture;

                  // if there is a list of parsed 'module' lines, then pass it in
                  if(gameControls.buildShipButton.modulePlans != null)
                  {
                     shipPlan.SetModulePlans(gameControls.buildShipButton.modulePlans);
                  }
               }

               // Ship type names starting with "enemy" in any letter case build enemy command
               // modules.
               bool enemy = gameControls.buildShipType.ToLower().StartsWith("enemy");
               // The command module cell is the press cell minus the ghost's cell offset, so the
               // hull lands where the ghost was shown.
               cm = CommandModule.CreateCommandModule((int)(gameControls.buildShipDownX - gameControls.shipBuildGhost.offsetTransform.cellOffset.x), (int)(gameControls.buildShipDownY - gameControls.shipBuildGhost.offsetTransform.cellOffset.y), shipPlan, enemy);
            }

            if (cm != null)
            {
               // set ship build button reference
               if (gameControls.buildShipButton != null)
               {
                  gameControls.buildShipButton.commandModule = cm;
                  cm.buildShipButton = gameControls.buildShipButton;
               }

               float angle = gameControls.buildShipAngle;
               cm.offsetTransform.eulerAngles = new Vector3(0,0,angle*Mathf.Rad2Deg);
               gameControls.Cancel(false);

               // deploy footprint
               cm.footprintDeployer.DeployFootprint(cm.transform.position, cm.transform.eulerAngles);

               // if completely built for some reason, complete all modules
               if (shipPlan is Ship8 || (GameSpace.editMode && Input.GetKey(KeyCode.B)))
               {
                  cm.CompletelyBuild();
               }

               if (shipPlan is Ship8)
               {
                  GameSpace.instance.TKwarpInObjectPool.GetObject(cm.offsetTransform.position);
               }
            }
         }
         // reset the initial angle-drag values for the next usage
         gameControls.buildShipDownX = -1;
         gameControls.buildShipDownY = -1;
         return;
      }

      if (GameSpace.instance.selectedShips.Count > 0)
      {
         bool movedCommandModule = false;
         // Each friendly ghost in a valid spot is ordered to move there. It slides when the slide
         // key is held, or when the target is within AUTO_SLIDE_DIST and no manual rotation was
         // set. Its ghost angle is then queued as the final heading.
         if (gameControls.moveShipDownX != -1)
         {
            foreach (CommandModule cm in GameSpace.instance.selectedShips)
            {
               //red x or complete the move
               if (cm.shipGhost.IsValidLocation(cm, new List<object>(GameSpace.instance.selectedShips.ToArray())) && !cm.enemy)
               {
                  bool slideModifier = ControlsManager.GetKey("SlideShip");
                  Vector3 posdiff = (new Vector3(cm.shipGhost.cellX*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cm.shipGhost.cellY*GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, 0) - cm.offsetTransform.position);
                  cm.MoveTo(cm.shipGhost.cellX, cm.shipGhost.cellY, slideModifier || (posdiff.magnitude <= AUTO_SLIDE_DIST && !gameControls.manualRotateShip));
                  // if possible to queue rotation, queue it up for ship move.. otherwise forget it
                  cm.QueueRotation(cm.shipGhost.offsetTransform.eulerAngles.z*Mathf.Deg2Rad);
                  movedCommandModule = true;
               }
            }
            // If at least one ship moved, the move mode is cancelled. Otherwise only the pivot is
            // cleared, so the ghosts follow the cursor again and the player can retry.
            if (movedCommandModule)
            {
               gameControls.Cancel(false);
            }
            else
            {
               gameControls.moveShipDownX = -1;
               gameControls.moveShipDownY = -1;
            }
            return;
         }
      }
      gameControls.initialShipSelectClick = new Vector2(float.MinValue, float.MinValue);
   }

   #endregion

   #region Action: OnMouse

   /// <summary>
   /// Runs every frame the button is held, so painting and some land builds repeat while dragging.
   /// Struc and terraform painting accept either button: the right one erases and the left one
   /// places.
   /// </summary>
   void OnMouse(int button) {
      if (gameControls.IsOverUI()) {
         return;
      }

      if (gameControls.buildUnitType == null && gameControls.editStruc && !gameControls.IsOverUI())
      {
         int size = gameControls.strucSize;
         bool enemy = gameControls.strucPanel.GetComponent<StrucPanel>().enemyToggle.isOn;
         bool built = gameControls.strucPanel.GetComponent<StrucPanel>().builtToggle.isOn;

         if (button == 1)
         {
            // Right button erases strucs with data 0; the last argument differs between erasing
            // (true) and placing (false).
            gameControls.CreateStrucs(enemy, 0, size, true);
         }
         else
         {
            bool armor = gameControls.strucPanel.GetComponent<StrucPanel>().armor;
            if (armor)
            {
               // Armor uses code 2; otherwise a direction of 0..7 gives 10 + direction and
               // anything else gives 1. The built toggle adds 1000, so direction 3 built gives
               // 1013.
               gameControls.CreateStrucs(enemy, built ? 1002 : 2, size, false);
            }
            else
            {
               int direction = gameControls.strucPanel.GetComponent<StrucPanel>().direction;
               int data = 1;
               if (direction >= 0 && direction <= 7)
                  data = 10 + direction;
               gameControls.CreateStrucs(enemy, built ? 1000 + data : data, size, false);
            }
         }
      }
      else if (gameControls.buildUnitType == null && gameControls.editTerraform && !gameControls.IsOverUI())
      {
         int size = gameControls.terraformSize;

         if (button == 1)
         {
            // Terraform brush writes 0 with the right button and 1 with the left, at the panel's
            // brush size.
            gameControls.CreateTerraforms(0, size, true);
         }
         else
         {
            gameControls.CreateTerraforms(1, size, true);
         }
      }
      else
      {
         if (button != 0)
         {
            return;
         }
         if (gameControls.setTargetPoint)
         {
            return;
         }

         int cellX, cellY;
         gameControls.GetMouseCell(out cellX, out cellY);

         // Land structures in this list are placed on every held frame, so dragging lays a run of
         // them; an unlisted type name does nothing but still ends the handler.
         if (gameControls.buildUnitType != null)
         {
            if (gameControls.unitGhost != null)
            {
               if (gameControls.buildUnitType == "LandRoad")
               {
                  gameControls.CreateLandRoad();
               }
               else if (gameControls.buildUnitType == "LandReactor")
               {
                  gameControls.CreateLandReactor();
               }
               else if (gameControls.buildUnitType == "LandPhalanx")
               {
                  gameControls.CreateLandPhalanx();
               }
               else if (gameControls.buildUnitType == "LandMuni")
               {
                  gameControls.CreateLandMuni();
               }
               else if (gameControls.buildUnitType == "LandBog")
               {
                  gameControls.CreateLandBog();
               }
               else if (gameControls.buildUnitType == "LandOmni")
               {
                  gameControls.CreateLandOmni();
               }
               else if (gameControls.buildUnitType == "LandRelay")
               {
                  gameControls.CreateLandRelay();
               }
               else if (gameControls.buildUnitType == "LandLathe")
               {
                  gameControls.CreateLandLathe();
               }
               else if (gameControls.buildUnitType == "LandHarvester")
               {
                  gameControls.CreateLandHarvester();
               }
            }
            return;
         }
         if (gameControls.buildPieceType != null)
         {
            int pieceCellX, pieceCellY;
            gameControls.GetMousePieceCell(out pieceCellX, out pieceCellY);

            // A piece is placed only where the ghost reports a valid spot, and is positioned at
            // the centre of the piece cell under the cursor.
            if (gameControls.pieceGhost != null && gameControls.pieceGhost.IsValidBuildLocation())
            {
               GameObject piece = null;
               if (gameControls.buildPieceType == "CentralCore")
               {
                  piece = GameObject.Instantiate(GameSpace.instance.centralCorePrefab);
               }
               else if (gameControls.buildPieceType == "Piece")
               {
                  piece = GameObject.Instantiate(GameSpace.instance.piecePrefab);
               }
               else if (gameControls.buildPieceType == "Collector")
               {
                  piece = GameObject.Instantiate(GameSpace.instance.collectorPrefab);
               }
               else if (gameControls.buildPieceType == "Port")
               {
                  piece = GameObject.Instantiate(GameSpace.instance.portPrefab);
               }
               if (piece != null)
               {
                  float pixelCellX, pixelCellY;
                  gameControls.GetMousePieceCellCenter(out pixelCellX, out pixelCellY);
                  piece.transform.position = new Vector3(pixelCellX,pixelCellY,piece.transform.position.z);
               }
               gameControls.buildUnitType = null;
            }
            return;
         }

         int fieldSize = gameControls.GetAdjustedFieldSize(gameControls.fieldSize);

         // Field painting picks its vector from selectedDrawField. Codes 0, 1, 2, 5, 7, 10, 11 and
         // 12 paint a fixed direction with each component -s, 0 or +s; code 0 gives (-s, s), code
         // 12 gives (s, -s). Codes 3, 4, 8, 9 and 13 paint point, circular or follow fields
         // instead.
         if (gameControls.editFields)
         {
            float fieldStrength = 1.0f;
            // Strength comes from FIELD_LEVELS at the selected index, so that index must stay
            // inside the table.
            fieldStrength = GameSpace.FIELD_LEVELS[gameControls.selectedFieldStrength];
            // Erase takes priority over the chosen draw code and paints a zero vector.
            if (gameControls.eraseFields)
            {
               gameControls.CreateFields(new Vector3(0.0f, 0.0f, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 0)
            {
               gameControls.CreateFields(new Vector3(-fieldStrength, fieldStrength, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 1)
            {
               gameControls.CreateFields(new Vector3(0.0f, fieldStrength, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 2)
            {
               gameControls.CreateFields(new Vector3(fieldStrength, fieldStrength, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 5)
            {
               gameControls.CreateFields(new Vector3(-fieldStrength, 0.0f, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 7)
            {
               gameControls.CreateFields(new Vector3(fieldStrength, 0.0f, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 10)
            {
               gameControls.CreateFields(new Vector3(-fieldStrength, -fieldStrength, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 11)
            {
               gameControls.CreateFields(new Vector3(0.0f, -fieldStrength, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 12)
            {
               gameControls.CreateFields(new Vector3(fieldStrength, -fieldStrength, 0.0f), fieldSize);
            }
            else if (gameControls.selectedDrawField == 3)
            {
               gameControls.CreatePointFields(fieldStrength, fieldSize, true);
            }
            else if (gameControls.selectedDrawField == 4)
            {
               gameControls.CreatePointFields(fieldStrength, fieldSize, false);
            }
            else if (gameControls.selectedDrawField == 8)
            {
               gameControls.CreateCircularFields(fieldStrength, fieldSize, true);
            }
            else if (gameControls.selectedDrawField == 9)
            {
               gameControls.CreateCircularFields(fieldStrength, fieldSize, false);
            }
            else if (gameControls.selectedDrawField == 13)
            {
               gameControls.CreateFollowFields(fieldStrength, fieldSize);
            }
            // Remembers this frame's cell for the next held frame; OnMouseUp resets both to
            // int.MinValue.
            gameControls.lastFollowFieldX = cellX;
            gameControls.lastFollowFieldY = cellY;
         }
         else if (gameControls.editTerrain && !gameControls.IsOverUI())
         {
            int size = gameControls.terrainSize;
            int terrainType = gameControls.terrainType;
            // Erasing terrain paints type 0 with the current brush size.
            if (gameControls.eraseTerrain)
            {
               terrainType = 0;
            }
            gameControls.CreateTerrains(terrainType, size, gameControls.paintPlasmaUnderLand);
         }
         else if (gameControls.editLand && !gameControls.IsOverUI())
         {
            int size = gameControls.GetAdjustedFieldSize(gameControls.landSize);
            int landHeight = gameControls.landHeight;
            // Land is erased by the erase toggle or by holding either Shift key, both painting
            // height 0.
            if (gameControls.eraseLand || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
               landHeight = 0;
            }

            gameControls.CreateLands(landHeight, size);
         }
      }
   }

   #endregion

   /// <summary>
   /// Chooses how selected ship ghosts are laid out around a cell. With none selected it returns.
   /// With exactly one, that ship's ghost goes on the cell centre unless the ship is an enemy.
   /// Otherwise FleetMove1 or the slide key keeps the current formation, FleetMove2 leaves the
   /// ghosts where they are, and anything else packs them in a bunch.
   /// </summary>
   void ParkShipGhosts(int cellX, int cellY)
   {
      if (GameSpace.instance.selectedShips.Count <= 0)
      {
         return;
      }
      if (GameSpace.instance.selectedShips.Count == 1)
      {
         foreach (CommandModule cm in GameSpace.instance.selectedShips)
         {
            if (cm.enemy)
            {
               continue;
            }
            cm.shipGhost.offsetTransform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2);
         }
         return;
      }
      if (ControlsManager.GetKey("FleetMove1") || ControlsManager.GetKey("SlideShip"))
      {
         ParkShipsOriginalPositions(cellX, cellY);
         return;
      }
      else if (ControlsManager.GetKey("FleetMove2"))
      {
         // do nothing. wait for special methods
      }
      else
      {
         ParkShipsBunch(cellX, cellY);
         return;
      }
   }
   
   /// <summary>
   /// Places friendly ghosts one at a time in selection order, each avoiding the ones already
   /// placed. The first tries the target cell. A ghost that does not fit searches outward
   /// breadth-first from it.
   /// </summary>
   void ParkShipsBunch(int cellX, int cellY)
   {
      List<ShipGhostDisplay> parkedGhosts = new List<ShipGhostDisplay>();
      foreach (CommandModule cm in GameSpace.instance.selectedShips)
      {
         if (cm.enemy)
         {
            continue;
         }
         // A target off the grid stops the whole layout, leaving this and later ghosts where they
         // were.
         if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
         {
            return;
         }
         // try at the original location
         if (IsValidShipGhostLocation(cm.shipGhost, cellX, cellY, parkedGhosts))
         {
            cm.shipGhost.offsetTransform.position = new Vector3(cellX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, cellY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2);
            parkedGhosts.Add(cm.shipGhost);
         }
         else
         {
            HashSet<int> discovered = new HashSet<int>();
            Queue<int> searchQueue = new Queue<int>();
            int searchCount = 0;
            // Cells are encoded as x + y * GRID_WIDTH and decoded with % and /; the discovered set
            // stops a cell being queued twice.
            discovered.Add(cellX + cellY * GameSpace.GRID_WIDTH);
            searchQueue.Enqueue(cellX + cellY * GameSpace.GRID_WIDTH);
            int tempX, tempY;
            int tempLoc;
            int increment = 3;
            do
            {
               searchCount++;
               tempLoc = searchQueue.Dequeue();//this will be valid because I do a .Count check in the while loop
               tempX = tempLoc % GameSpace.GRID_WIDTH;
               tempY = tempLoc / GameSpace.GRID_WIDTH;
               if (IsValidShipGhostLocation(cm.shipGhost, tempX, tempY, parkedGhosts))
               {
                  cm.shipGhost.offsetTransform.position = new Vector3(tempX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, tempY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2);
                  parkedGhosts.Add(cm.shipGhost);
                  break;
               }
               else
               {
                  // Neighbours are three cells away in each of the four directions; from (10,10)
                  // the search queues (7,10), (10,7), (13,10) and (10,13). The bounds tests keep
                  // every queued cell on the grid.
                  if (tempX >= increment)
                  {
                     int nextVal = (tempX - increment) + (tempY) * GameSpace.GRID_WIDTH;
                     if (!discovered.Contains(nextVal))
                     {
                        discovered.Add(nextVal);
                        searchQueue.Enqueue(nextVal);
                     }
                  }
                  if (tempY >= increment)
                  {
                     int nextVal = (tempX) + (tempY - increment) * GameSpace.GRID_WIDTH;
                     if (!discovered.Contains(nextVal))
                     {
                        discovered.Add(nextVal);
                        searchQueue.Enqueue(nextVal);
                     }
                  }
                  if (tempX < GameSpace.GRID_WIDTH - increment)
                  {
                     int nextVal = (tempX + increment) + (tempY) * GameSpace.GRID_WIDTH;
                     if (!discovered.Contains(nextVal))
                     {
                        discovered.Add(nextVal);
                        searchQueue.Enqueue(nextVal);
                     }
                  }
                  if (tempY < GameSpace.GRID_HEIGHT - increment)
                  {
                     int nextVal = (tempX) + (tempY + increment) * GameSpace.GRID_WIDTH;
                     if (!discovered.Contains(nextVal))
                     {
                        discovered.Add(nextVal);
                        searchQueue.Enqueue(nextVal);
                     }
                  }
               }
            }
            while (searchQueue.Count > 0 && searchCount < 99999);
            if (searchCount > 9999)
            {
               Debug.Log("ParkShipsBunch overflow");
            }
         }
      }
   }

   /// <summary>
   /// Lines formation: rows step back 3 cells at a time behind the first friendly ghost's heading
   /// (11 rows, 0..30). Within a row, columns go outward along the perpendicular, trying one side
   /// and then the other, and each ghost takes the first free spot.
   /// </summary>
   void ParkShipsInLines(int cellX, int cellY)
   {
      float angle = float.MinValue;
      List<ShipGhostDisplay> parkedGhosts = new List<ShipGhostDisplay>();
      foreach (CommandModule cm in GameSpace.instance.selectedShips)
      {
         if (cm.enemy)
         {
            continue;
         }
         if (angle == float.MinValue)
         {
            angle = cm.shipGhost.offsetTransform.eulerAngles.z * Mathf.Deg2Rad;
         }
         float perpRot = angle + Mathf.PI/2;
         float backRot = angle + Mathf.PI;
         float perpCos = Mathf.Cos(perpRot);
         float perpSin = Mathf.Sin(perpRot);
         float backCos = Mathf.Cos(backRot);
         float backSin = Mathf.Sin(backRot);
         // every 3 rows back
         int newX = -1;
         int newY = -1;
         int xOffNum = 0;
         int yOffNum = 0;
         bool foundIt = false;
         for (int back = 0; back < 31; back += 3)
         {
            xOffNum = 0;
            yOffNum = 0;
            // all columns on this row
            for (int col = 0; col < 31; col++)
            {
               // For a heading of 0, the perpendicular is 90 degrees and back is 180 degrees, so
               // col 2 on the row 3 back gives (cellX - 3, cellY + 2) and its mirror (cellX - 3,
               // cellY - 2).
               int addend = Mathf.RoundToInt(perpCos * col);
               int back1 = Mathf.RoundToInt(perpSin * col);
               int perpDirX = Mathf.RoundToInt(backCos * back);
               int perpDirY = Mathf.RoundToInt(backSin * back);
               int newXoff = cellX + addend + perpDirX;
               int newYoff = cellY + back1 + perpDirY;
               int newXoffR = cellX - addend + perpDirX;
               int newYoffR = cellY - back1 + perpDirY;

               // Both counters are zero at the start of each row and the loop stops at the first
               // hit, so every accepted spot lies at least one column off the row's centre line.
               if (col > xOffNum && newXoff >= 0 && newXoff < GameSpace.GRID_WIDTH && newYoff >= 0 && newYoff < GameSpace.GRID_HEIGHT && IsValidShipGhostLocation(cm.shipGhost, newXoff, newYoff, parkedGhosts))
               {
                  newX = newXoff;
                  newY = newYoff;
                  xOffNum = col;
                  foundIt = true;
                  break;
               }
               else if (col > yOffNum && newXoffR >= 0 && newXoffR < GameSpace.GRID_WIDTH && newYoffR >= 0 && newYoffR < GameSpace.GRID_HEIGHT && IsValidShipGhostLocation(cm.shipGhost, newXoffR, newYoffR, parkedGhosts))
               {
                  newX = newXoffR;
                  newY = newYoffR;
                  yOffNum = col;
                  foundIt = true;
                  break;
               }
            }
            if (foundIt)
            {
               break;
            }
         }
         if (newX != -1)
         {
            cm.shipGhost.offsetTransform.position = new Vector3(newX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, newY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2);
            parkedGhosts.Add(cm.shipGhost);
         }
      }
   }

   /// <summary>
   /// Flat cell indices (x + y * GRID_WIDTH) covered by hulls of ghosts already placed in the
   /// current ParkShipsOriginalPositions pass; it is cleared at the start of each pass.
   /// </summary>
   HashSet<int> parkedGhostOccupiedMap = new HashSet<int>();
   /// <summary>
   /// Works out the grid cells that cm's hull would cover, rotating each occupied hull cell about
   /// the command module cell by the ghost's current angle. With update it records them and returns
   /// false. Otherwise it returns true as soon as one is already taken. Negative posX or posY means
   /// the ghost's own position is used, and off-grid cells are ignored.
   /// </summary>
   bool QueryParkedGhostOccupiedMap(CommandModule cm, bool update, float posX = -1, float posY = -1)
   {
      int[,] hullPlan = cm.shipPlan.hullPlan;
      int width = cm.shipPlan.GetHullWidth();
      int height = cm.shipPlan.GetHullHeight();
      float realAngle = cm.shipGhost.transform.eulerAngles.z * Mathf.Deg2Rad;
      float realSin = Mathf.Sin(realAngle);
      float realCos = Mathf.Cos(realAngle);
      float cx; 
      if (posX < 0)
      {
         cx = cm.shipGhost.transform.position.x;
      }
      else
      {
         cx = posX;
      }
      float cy;
      if (posY < 0)
      {
         cy = cm.shipGhost.transform.position.y;
      }
      else
      {
         cy = posY;
      }
      for (int y = 0; y < height; y++)
      {
         for (int x = 0; x < width; x++)
         {
            int data = cm.shipPlan.hullPlan[x, y];
            if (data > 0)
            {
               int realOffX = x - cm.shipPlan.commandModuleX;
               int realOffY = y - cm.shipPlan.commandModuleY;
               // Standard 2D rotation; a hull cell 2 to the right of the command module at 90
               // degrees (sin 1, cos 0) lands 2 cells above the centre.
               int realX = (int)((cx + (realOffX*realCos - realOffY*realSin)*GameSpace.GRID_SIZE)/(float)GameSpace.GRID_SIZE);
               int realY = (int)((cy + (realOffX*realSin + realOffY*realCos)*GameSpace.GRID_SIZE)/(float)GameSpace.GRID_SIZE);
               if (realX < 0 || realY < 0 || realX >= GameSpace.GRID_WIDTH || realY >= GameSpace.GRID_HEIGHT)
               {
                  continue;
               }
               int cellLoc = realX + realY * GameSpace.GRID_WIDTH;
               if (update)
               {
                  //keep real coords
                  parkedGhostOccupiedMap.Add(cellLoc);
               }
               else if (parkedGhostOccupiedMap.Contains(cellLoc))
               {
                  return true;
               }
            }
         }
      }
      return false;
   }

   /// <summary>
   /// Keeps the fleet's shape: each friendly ship's ghost goes to the target cell plus that ship's
   /// offset from the group centre. A spot whose hull overlaps ghosts already placed is pushed
   /// further out along the direction of that offset.
   /// </summary>
   void ParkShipsOriginalPositions(int cellX, int cellY)
   {
      float angle = float.MinValue;
      List<ShipGhostDisplay> parkedGhosts = new List<ShipGhostDisplay>();

      int originalCenterX = -1;
      int originalCenterY = -1;
      float shipCount = 0.0f;
      // find center of all selected ships
      foreach (CommandModule cm in GameSpace.instance.selectedShips)
      {
         if (cm.enemy)
         {
            continue;
         }
         originalCenterX += cm.offsetCellX;
         originalCenterY += cm.offsetCellY;
         shipCount += 1.0f;
      }

      if (shipCount > 0.0f)
      {
         // Integer average of the selected friendly ships' offset cells, truncated toward zero.
         originalCenterX = (int)(originalCenterX/shipCount);
         originalCenterY = (int)(originalCenterY/shipCount);

         parkedGhostOccupiedMap.Clear();
         foreach (CommandModule cm in GameSpace.instance.selectedShips)
         {
            if (cm.enemy)
            {
               continue;
            }
            int xOff = cm.cellX - originalCenterX;
            int yOff = cm.cellY - originalCenterY;
            // Each axis steps by the sign of its offset; a ship 4 cells right and 2 below the
            // centre gets xDir 1 and yDir -1, so r = 1 tests (cellX + 5, cellY - 3). A ship on the
            // centre gets 0, 0 and retries the same cell.
            int xDir = (xOff > 0) ? 1 : ((xOff < 0) ? -1 : 0);
            int yDir = (yOff > 0) ? 1 : ((yOff < 0) ? -1 : 0);
            int newX = -1;
            int newY = -1;
            // try to find a place that functions
            for (int r = 0; r < 60; r++)
            {
               int testX = cellX + xOff + r * xDir;
               int testY = cellY + yOff + r * yDir;
               //because it expects real coords, whereas it is parking ghosts first
               if (!QueryParkedGhostOccupiedMap(cm, false, testX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, testY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2))
               {
                  newX = testX;
                  newY = testY;
                  break;
               }
            }
            if (newX != -1)
            {
               cm.shipGhost.transform.position = new Vector3(newX * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2, newY * GameSpace.GRID_SIZE + GameSpace.GRID_SIZE/2);
               parkedGhosts.Add(cm.shipGhost);
               // Recording happens after moving the ghost, since the query reads the ghost's new
               // position when no override is passed.
               QueryParkedGhostOccupiedMap(cm, true);
            }
         }
      }
   }

   /// <summary>
   /// A ghost fits at a cell when the cell is on the grid and the ghost, centred there, overlaps
   /// none of the already placed ghosts (itself excluded). Terrain and other units are not checked
   /// here.
   /// </summary>
   bool IsValidShipGhostLocation(ShipGhostDisplay sgd, int cellX, int cellY, List<ShipGhostDisplay> parkedGhosts)
   {
      if (cellX < 0 || cellY < 0 || cellX >= GameSpace.GRID_WIDTH || cellY >= GameSpace.GRID_HEIGHT)
      {
         return false;
      }
      //now check that they don't overlap with the other ship ghosts that have been moved already
      foreach (ShipGhostDisplay sgd2 in parkedGhosts)
      {
         if (sgd != sgd2 && ShipGhostsOverlap(cellX*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, cellY*GameSpace.GRID_SIZE + GameSpace.GRID_SIZEHALF, sgd, sgd2))
         {
            return false;
         }
      }
      return true;
   }

   /// <summary>
   /// Cheap circle test first: if the centres are further apart than the two largest dimensions
   /// combined (in grid cells times GRID_SIZE), the ghosts cannot touch. Otherwise it falls back to
   /// an oriented-box test.
   /// </summary>
   bool ShipGhostsOverlap(float x, float y, ShipGhostDisplay s1, ShipGhostDisplay s2)
   {
      float dx = s2.transform.position.x - x;
      float dy = s2.transform.position.y - y;
      float distSquared = dx * dx + dy * dy;
      float radii = (s2.largestDimension + s1.largestDimension) * GameSpace.GRID_SIZE;
      if (distSquared > radii * radii)
      {
         return false;
      }
      // Colliders are created lazily on first use and reused, with their pose refreshed on every
      // call.
      if (s1.obbCollider == null)
      {
         s1.obbCollider = new OBBCollision();
      }
      // s1 is tested at the candidate point with its current rotation. Both boxes are shrunk by 2
      // world units in each dimension so ghosts whose edges only touch do not count as
      // overlapping.
      s1.obbCollider.UpdatePosition(new Vector2(x, y), s1.width * GameSpace.GRID_SIZE - 2, s1.height * GameSpace.GRID_SIZE - 2, s1.transform.eulerAngles.z * Mathf.Deg2Rad);
      if (s2.obbCollider == null)
      {
         s2.obbCollider = new OBBCollision();
      }
      s2.obbCollider.UpdatePosition(new Vector2(s2.offsetTransform.position.x, s2.offsetTransform.position.y), s2.width * GameSpace.GRID_SIZE - 2, s2.height * GameSpace.GRID_SIZE - 2, s2.transform.eulerAngles.z * Mathf.Deg2Rad);
      bool overlaps = s1.obbCollider.Overlaps(s2.obbCollider);
      return overlaps;
   }
}
