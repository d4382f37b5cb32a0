/*
 * Runs one session of a city-map training task: the user fills the missing cells of a grid map
 * with spare pieces, then walks a token from the start cell past every sight to the goal. Start
 * prepares the texts, picks left- or right-side controls from the patient's neglect side, and
 * calls StartNewLevel; the VISATask callback then restarts the session timer and starts
 * BuildTaskElements, which draws the grid and the four spare pieces. Drop, rotate and token-move
 * handlers update the cells, and a single continue button, whose meaning is held in
 * continueBtnState, moves the task from map filling to route walking to scoring.
 * EvaluateAndSaveResult hands currentResult to the VISA data saver and shows the level-change
 * feedback, whose button starts the next level. Shared state lives in currentResult,
 * levelDescription, mapScripts, pauseStartTime and trainingDurationIsOver, and an end-of-session
 * coroutine can interrupt at any point.
 */
using static HeadAppLevelStrategy.FSA;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using FSB;
using MardakGames.EasyDebugLogger;
using UnityEngine.EventSystems;

/// <summary>
/// Scene controller; every public field below must be assigned in the inspector, because the
/// methods use them without null checks.
/// </summary>
public class VISATrainingSceneScript : MonoBehaviour {
    // definition der Komponenten, die im Inspektor gesetzt werden müssen
    public RectTransform cityMapPanel;
    /// <summary>
    /// Holds the four spare pieces; Update keeps its GridLayoutGroup cell size equal to the map
    /// grid's so that pieces match cells.
    /// </summary>
    public RectTransform cityMapPiecesPanel;
    /// <summary>
    /// Only one of the two score texts is written, the one chosen by EnableLeftRightElements as
    /// scoreTextCurrent.
    /// </summary>
    public TextMeshProUGUI scoreTextLeft;
  	public TextMeshProUGUI scoreTextRight;
    /// <summary>
    /// The coins' grandparents are toggled as a whole; the active coin's RectTransform is the
    /// target of every points animation.
    /// </summary>
    public GameObject coinLeft;
    public GameObject coinRight;
    public GameObject leftHelpButton;
    public GameObject rightHelpButton;
    /// <summary>
    /// Gets keyboard selection as soon as a pause starts, so the pause can be ended without a
    /// pointer.
    /// </summary>
    public UnityEngine.UI.Button endPauseButton;
    public Canvas myCanvas;
    public UnsplashImageLoader unsplashImageLoader;
    public EvnorioInputModule keyboardInput;
    /// <summary>
    /// Shows the level 1-based; it and the restart button are visible only in debug builds.
    /// </summary>
    public TMP_InputField levelInputField;
    public GameObject restartLevelButton;
    public GameObject leftPauseBtnPanel;
    public GameObject rightPauseBtnPanel;
    public GameObject leftContinueBtn;
    public GameObject rightContinueBtn;
    /// <summary>
    /// Hidden once the task callback in StartNewLevel runs.
    /// </summary>
    public RectTransform progressPanelHorziontal;
    public InstructionPanelScript instructionPanel;
    /// <summary>
    /// Instantiated under the canvas for each points animation and must carry a PointsTextMover.
    /// </summary>
    public GameObject pointsTextMoverPrefab;
    /// <summary>
    /// Used for both map cells and spare pieces, so it must carry a VISACityMapPieceScript.
    /// </summary>
    public GameObject cityMapPiecePrefab;
    public TextMeshProUGUI headlineText;
    
    // Variablen zur Steuerung der Funktionalität
    bool trainingDurationIsOver;

    // Methoden für Ausgaben auf der Console für Debug-Zwecke
    public void WriteDebugLog(string pos) {
  	   	// Frame rate comes from the smoothed frame time, e.g. 0.02 s gives 50 FPS; the mm:ss,f
  	   	// format prints minutes, seconds and tenths.
  	   	float d = Time.smoothDeltaTime;
  	   	float fps = 1 / d;
        Debug.Log(string.Format("Time:{0:mm:ss,f}; Pos:{1}; FPS:{2}",
                                DateTime.Now, pos, Mathf.RoundToInt(fps)));
  	}
    
    // Routinen um auf häufig genutzeDaten einfacher zugreifen zu können
    HA_VISA_Param CurrentParam { get { return DS.current_VISA_Param; } }
    /// <summary>
    /// Returns null when there is no data saver or no chosen user; it never creates either.
    /// </summary>
    HA_Patient CurrentPatient {
        get {
            if (UserDataSaver.instance == null || UserDataSaver.instance.choosenUser == null)
                return null;
            return UserDataSaver.instance.choosenUser.patient;
        }
    }
    /// <summary>
    /// Shorthand accessors for the VISA data store and the text service singletons.
    /// </summary>
    VISADataSaver DS { get { return VISADataSaver.instance; } }
    TextParser TP { get { return TextParser.Instance; } }

    // Routine um alle Kindobjekte eines Transforms zu löschen
    void DestroyAllChilds(Transform parent) {
        // Enumerating a Transform visits only its direct children, and Unity's Destroy takes
        // effect at the end of the frame, so the children are still found during the rest of this
        // frame.
        foreach (Transform parentTransform in parent) {
            var childGameObject = parentTransform.gameObject;
            Destroy(childGameObject);
        }
    }
    
    #region MonoBehaviour methods
    // meistens wird in Awake() nur eine anderes Skript als Teil des selben GameObjekts angelegt
    void Awake() {
        // The activity counter lives on the same GameObject; EvaluateAndSaveResult reads and
        // resets its actions per minute for each result.
        amScript = gameObject.AddComponent<ActivityMeasurementScript>();
    }
    
    // zu Beginn der Ausführung wird immer die Start-Funktion aufgerufen 
    void Start () {
        // Das korrekte Startdatum von Skript-Ausführungen liegt erst im Start()
        if (TP == null) 
            return;
        // Loads the scene's texts; this must precede every TP.GetValue call below.
        TP.InitalizeScene("VISA", true);
        
        // A run started from a plan entry is flagged as started, and when that entry fixes a level
        // (LevelChoice not -1) for a non-therapist user, leaving the scene returns to
        // ModuleChoiceScene.
        if (UserDataSaver.instance.startPlanEntry != null) {
            UserDataSaver.instance.startPlanEntry.trainingWasStarted = true;
            if (UserDataSaver.instance.startPlanEntry.LevelChoice != -1 && !UserDataSaver.instance.UserIsTherapist) 
                SceneFader.instance.ReplaceSceneToReturn("ModuleChoiceScene");
        }
        
    	// Must run before StartNewLevel, because it sets scoreTextCurrent, currentContinueButton,
    	// continueButtonText and the grid layouts that the level setup uses.
    	EnableLeftRightElements();
    	StartNewLevel();
    }
    
    // anhand der Neglektseite des Patienten werden fast alle Bedienelementen auf der jeweils linken oder rechten Seite angezeigt 
    void EnableLeftRightElements() {
        // Without a patient the side stays nsWithout, which gives the same layout as any side
        // other than nsRight.
        var ns = HA_NeglectSide.nsWithout;
    	if (CurrentPatient != null)
    	    ns = CurrentPatient.neglectSide;
    	// Pause and continue buttons sit opposite the coin and help button; for nsRight that means
    	// pause and continue on the left, coin and help on the right.
    	leftPauseBtnPanel.SetActive(ns == HA_NeglectSide.nsRight);
    	rightPauseBtnPanel.SetActive(ns != HA_NeglectSide.nsRight);
    	coinLeft.transform.parent.parent.gameObject.SetActive(
    	        ns != HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
    	coinRight.transform.parent.parent.gameObject.SetActive(
    	        ns == HA_NeglectSide.nsRight && CurrentPatient.UseGamepoints);
    	leftContinueBtn.transform.parent.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
    	rightContinueBtn.transform.parent.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
    	leftHelpButton.transform.parent.parent.gameObject.SetActive(ns != HA_NeglectSide.nsRight);
    	rightHelpButton.transform.parent.parent.gameObject.SetActive(ns == HA_NeglectSide.nsRight);
    	
    	// The current* fields spare the other methods from checking the side again.
    	if (ns == HA_NeglectSide.nsRight) {
    	    scoreTextCurrent = scoreTextRight;
    	    coinCurrent = coinRight;
    	    currentHelpButton = rightHelpButton;
      	    currentContinueButton = leftContinueBtn;
     	} else {
    	    scoreTextCurrent = scoreTextLeft;
    	    coinCurrent = coinLeft;
    	    currentHelpButton = leftHelpButton;
      	    currentContinueButton = rightContinueBtn;
     	} 
      	// Update skips resizing while cityMapPanelGLG is still null.
      	cityMapPanelGLG = cityMapPanel.gameObject.GetComponent<GridLayoutGroup>();
      	cityMapPiecesPanelGLG =  cityMapPiecesPanel.gameObject.GetComponent<GridLayoutGroup>();
     	continueButtonAutoContinue = currentContinueButton.GetComponent<AutoContinueButton>();
     	// The first child text named exactly "Continue Button Text" becomes the label that
     	// SetContinueBtnState rewrites.
     	foreach (var txt in currentContinueButton.GetComponentsInChildren<TextMeshProUGUI>()) 
     	    if (txt.name == "Continue Button Text") {
     	        continueButtonText = txt;
     	        break;
     	    }
    }
    #endregion

    // für Testzwecke: Lade ein beliebiges Level
    public void OnRestartLevelButtonClicked() {
         // Converts the 1-based input to a 0-based level clamped to 0..15, e.g. "20" gives 19,
         // clamped to 15 and shown again as "16"; the level is then marked available before
         // starting it.
         DS.level = int.Parse(levelInputField.text) - 1;
         if (DS.level < 0)
             DS.level = 0;
         else if (DS.level >= 16)
             DS.level = 15;
         levelInputField.text = (DS.level + 1).ToString();
         DS.levelAvailable[DS.level] = true;
         StartNewLevel();
    }

    // DAS Level starten
    void StartNewLevel() {
       // The debug field and button are refreshed on every level so they show the level actually
       // started.
       levelInputField.text = (DS.level + 1).ToString();
       levelInputField.gameObject.SetActive(Debug.isDebugBuild);
       restartLevelButton.SetActive(Debug.isDebugBuild);
       // Snapshot of the current level's parameters; map size, rotation rule, points and
       // instruction indices below all come from it.
       levelDescription = DS.LevelDescription;
       
       // neues Ergebnis erstellen (und stornieren falls der vorige Task nicht abgeschlossen wurde)
       try {
           // On failure currentResult is cleared before rethrowing, so later handlers find null
           // instead of the previous level's result.
           currentResult = DS.CreateAndAppendResult();
           currentResultSaved = false;
       } catch {
           currentResult = null;
           throw;
       }
       
       // alte Panels löschen
       DestroyAllChilds(cityMapPanel);
       DestroyAllChilds(cityMapPiecesPanel);
     	
       // The wait text stays until SetContinueBtnState writes a task headline.
       TP.SetTextToMarker(headlineText, "PleaseWait");     
     	
     	// Ließe UI-Änderungen ohne weitere Verzögerung wirksam werden, um den Text zu aktualisieren
     	Canvas.ForceUpdateCanvases();
     	
     	// startet eine VISA-Aufgabe, die in BuildTaskElements() weitergeführt wird
     	var preCalc = DS.GetPreCalcLevel(DS.level, -1);
     	// The lambda stamps the level change time, hides the progress panel, restarts the session
     	// timer, and then builds the UI in a coroutine.
     	currentTask = new VISATask(
     	      levelDescription, CurrentParam.UseWaylengthTask, this, preCalc.randSeed, preCalc.minSteps,
     	      () => { 
     	              DS.lastTimeOfLevelChange = DateTime.Now;
     	              progressPanelHorziontal.gameObject.SetActive(false);
     	              TrainingStartedMeasureTime();
     	              StartCoroutine(BuildTaskElements()); 
     	              WriteDebugLog("StartNewLevel ends");
     	          });
     }
     
    /// <summary>
    /// The first end-of-frame wait lets the Destroy calls from StartNewLevel finish before new
    /// cells are created; the second lets the fresh layout settle before the next branch.
    /// </summary>
    IEnumerator BuildTaskElements() {
        yield return new WaitForEndOfFrame();
    	SetContinueBtnState(ContinueBtnState.invisible);
        // Total cell count, e.g. a 4 x 3 map records 12.
        currentResult.CardsOnMap = levelDescription.mapWidth * levelDescription.mapHeigth;
    	DrawCityMap();
    	ShowScoreText();
     	yield return new WaitForEndOfFrame();
     	
    	// falls die Karte vervollständigt werden muss, wird die Anzahl der einzufügenden Karten gesetzt
        if (CurrentParam.CreateCityMap) {
            currentResult.NumCardsToInsert = levelDescription.numMissingCards;
        } else {
            currentResult.NumCardsToInsert = 0;
    	    SetContinueBtnState(ContinueBtnState.restartMapwalk);
    	    // startet direkt die Wegsuche
    	    OnContinueButtonClicked();
        }
    }
    
    // Anzeige von Spielpunkten und dem Level
    void ShowScoreText() {
    	// Shown points are the stored total plus the points earned in this level so far.
    	var points = currentResult.GamePoints + DS.GamePoints;
    	var pointsText = points.ToString();
    	// Level_No is a format text that receives the 1-based level as {0}.
    	var levelText =  string.Format(TP.GetValueModuleGlobal("Level_No"), VISADataSaver.instance.level + 1);
    	// The order is mirrored so that, for nsRight, the level is printed before the points, e.g.
    	// "Level 3 / 120" instead of "120 / Level 3".
    	if (UserDataSaver.instance.choosenUser.patient.neglectSide == HA_NeglectSide.nsRight) {
    		pointsText = levelText + " / " + pointsText;
     	} else {
      		pointsText = pointsText + " / " + levelText;
     	}
    	scoreTextCurrent.text = pointsText;
    }

    // Anzeigen einer Kopfzeile, um den Nutzer aufgabenspezifisch zu unterstützen
    void SetHeadlineText(string marker, int numSpeaks) {
    	// The text is always shown, but it is spoken only while the marker's counter is below
    	// numSpeaks; the counter grows on every call and is never reset, so with numSpeaks 1 a
    	// headline is spoken once per scene visit.
    	TP.SetTextToValue(headlineText, TP.GetValue(marker), false);
    	int numSpoken = 0;
    	if (numSpokenDict.ContainsKey(marker)) 
    		numSpoken = numSpokenDict[marker];
    	if (numSpoken < numSpeaks)
    		TP.SpeakTextOfAllChilds(headlineText.gameObject);
    	numSpokenDict[marker] = ++numSpoken;
     }

    // Zeichnen der Karte auf der Spieloberfläche
    void DrawCityMap() {
     	// constraintCount is taken from mapHeigth; whether this fixes rows or columns depends on
     	// the constraint set on the grid component.
     	instructionPanel.gameObject.SetActive(false);
     	DestroyAllChilds(cityMapPanel);
     	cityMapPanelGLG.constraintCount = levelDescription.mapHeigth;
    	cityMapPanel.gameObject.SetActive(true);
    	mapScripts = new List<VISACityMapPieceScript>();
    	// Cell i displays currentTask.map[i]; this index pairing is relied on by OnCardRotated and
    	// by cardsToInsertIdx.
    	for (int i = 0; i < currentTask.map.Count; i++) {
    		var mapPieceGO = Instantiate(cityMapPiecePrefab);
    		mapPieceGO.name = "MapPiece" + i;
     		mapPieceGO.transform.SetParent(cityMapPanel, false);
     		var mapPieceScript = mapPieceGO.GetComponent<VISACityMapPieceScript>();
    		// Map cells receive the rotate and token-move callbacks; spare pieces created below
    		// receive only the drop callback.
    		mapPieceScript.SetCard(currentTask.map[i], cityMapPanel.parent, 
    		       OnCardDropped, OnCardRotated, OnTokenMoved, true, false);
            // A cell needs insertion only when map completion is enabled and its index is listed
            // in cardsToInsertIdx; WasInitiallyEmpty keeps that starting value for later checks.
            mapPieceScript.InsertNeeded = (CurrentParam.CreateCityMap && currentTask.cardsToInsertIdx.IndexOf(i) >= 0);
    		mapPieceScript.WasInitiallyEmpty = mapPieceScript.InsertNeeded;
     		mapScripts.Add(mapPieceScript);
     	}

    	// Erstelle Panel mit nicht eingesetzten Teilen unter der Karte
    	DestroyAllChilds(cityMapPiecesPanel);
     	cityMapPiecesPanel.gameObject.SetActive(true);
    	pieceScripts = new List<VISACityMapPieceScript>();
    	// Creates one spare piece of each of the four shapes, each with four connection entries,
    	// one per side, stacked at yPos 0 to 3.
    	CreatePiece(
    		new CityMapCard.ConnectionKind[] {
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.noConnected, 
        		CityMapCard.ConnectionKind.noConnected}, "CornerPiece", 0, true);
    	CreatePiece(
    		new CityMapCard.ConnectionKind[] {
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.noConnected, 
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.noConnected}, "LinePiece", 1, true);
    	CreatePiece(
    		new CityMapCard.ConnectionKind[] {
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.noConnected}, "T_Piece", 2, true);
    	CreatePiece(
    		new CityMapCard.ConnectionKind[] {
        		CityMapCard.ConnectionKind.bothDirs, 
         		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.bothDirs, 
        		CityMapCard.ConnectionKind.bothDirs}, "CrossPiece", 3, true);
     	// Zeroing the remembered size forces Update to recompute cell sizes on the next frame.
     	oldCityMapPanelSize = Vector2.zero;
    }

    // Erstelle ein Einzelteil
    void CreatePiece(CityMapCard.ConnectionKind[] connections, string pieceName, int yPos, bool allowRotate) {
     		var pieceGO = Instantiate(cityMapPiecePrefab);
    		pieceGO.name = pieceName;
     		pieceGO.transform.SetParent(cityMapPiecesPanel, false);
     		var pieceScript = pieceGO.GetComponent<VISACityMapPieceScript>();
    		// The constructor's connections are replaced right after by the given shape.
    		CityMapCard card = new CityMapCard(0, yPos, 1, 4,null);
    		card.connections = connections;
    		pieceScript.SetCard(card, cityMapPiecesPanel.parent, OnCardDropped, null, null, false, true);
    		pieceScript.AllowRotate = allowRotate;
    		pieceScripts.Add(pieceScript);
    }

    // Event-Handler: Verarbeitet das Loslassen eines Einzelteils um es auf die Karte einzufügen
    void OnCardDropped(Vector2 mousePos, VISACityMapPieceScript droppedPiece) {
     	// The first map cell under the pointer takes the drop; it is accepted only when the piece
     	// comes from the spare panel and the cell still needs insertion, and any drop over a cell
     	// ends the handler.
     	for (int i = 0; i < mapScripts.Count; i++) {
    		if (IsMouseOnPiece(mousePos, mapScripts[i])) {
       		    Debug.Log(string.Format("Piece {0} dropped on piece {1}",
        	                            droppedPiece.name, mapScripts[i].name));
    		    if (!droppedPiece.dragSourceIsMap && mapScripts[i].InsertNeeded) {
    		        mapScripts[i].DropPiece(droppedPiece);  
                    // On levels where the user must rotate pieces, the completeness check runs
                    // right after the drop instead of waiting for a rotation.
                    if (levelDescription.userNeedsToRotate)
                        OnCardRotated(droppedPiece);
                }
     			return;
    		}
  		}
     	// Dragging a placed piece off the map removes it, and the continue button is hidden
     	// because the map is incomplete again.
     	if (droppedPiece.dragSourceIsMap) {
      		droppedPiece.DragPieceOut();
     		SetContinueBtnState(ContinueBtnState.invisible);
    	}
    }
    
    // Event-Handler: Nach dem Drehen eines Einzelteils wird geprüft, ob alle fehlenden Teile eingefügt sind
    void OnCardRotated(VISACityMapPieceScript droppedPiece) {
     	// The map counts as filled once no cell still has InsertNeeded set.
     	bool allWellPlaced = true;
     	for (int i = 0; i < mapScripts.Count; i++) {
    		if(mapScripts[i].InsertNeeded) {
    			allWellPlaced = false;
     			break;
    		}
  		}
     	if (allWellPlaced) {
    		// The initially empty cells' cards receive the connections stored in currentTask.map
    		// at the same index.
    		for (int i = 0; i < mapScripts.Count; i++) {
     			if (mapScripts[i].WasInitiallyEmpty) 
                    mapScripts[i].card.connections = currentTask.map[i].connections;
            }
     		// Shows the continue button with a 15 second auto-continue.
     		SetContinueBtnState(ContinueBtnState.mapFillComplete, 15f);
    	} else {
     		SetContinueBtnState(ContinueBtnState.invisible);
    	}
    }
    
    // Event-Handler: Wird ein Wegmarker verschoben, wird geprüft, ob der Weg zum Zielpunkt auch kurz genug ist.
    void OnTokenMoved(CityMapCard fromCard, VISACityMapPieceScript toPiece) {
      	// Token visibility follows each card's hasToken flag after the move.
      	foreach (var p in mapScripts)
      	    p.ShowToken = p.card.hasToken;
 		VISACityMapPieceScript fromMapPieceScript = null;
 		for (int i = 0; i < mapScripts.Count; i++) {
    		if (mapScripts[i].card == fromCard) {
    			fromMapPieceScript = mapScripts[i];
     			break;
     		}
     	}
     	var toCard = toPiece.card;
     	List<CityMapCard> neighbors = toCard.Neighbors;
     	// die Bewegung auf neue Karte anzeigen
    	toPiece.whiteImages[4].color = VISAConst.WAYCOLOR;
     	toPiece.MarkCard(VISAConst.WAYCOLOR);
     	// Prüfen, ob das Sehenswürdigkeitstoken an eine neue Sehenswürdigkeit geschoben wird
    	if (toCard.sightAtPlaceIdx > -1 && !toCard.sightWasVisited) {
    	    toCard.sightWasVisited = true;
    		MakeCoinFly(toPiece.transform as RectTransform, false, 1);
    	}
    	numStepsUserNeeded++;
    	// prüft, ob der Weg jetzt am Zielpunkt klar ist
    	if (AllSightsAreVisited() && toCard.isGoalPoint) 
    	    EvaluateWayLength();
    	// Position der Verbindungsstrecken auf der neuen Karte farbig in Weg-Form anzeigen
     	for (int i = 0; i < neighbors.Count; i++) {
     		if (neighbors[i] == fromCard) {
         		switch(i) {
   					case 0:
            			toPiece.whiteImages[ 1].color = VISAConst.WAYCOLOR;
            			fromMapPieceScript.whiteImages[ 7].color = VISAConst.WAYCOLOR;
     					break;
     				case 1:
          				toPiece.whiteImages[ 5].color = VISAConst.WAYCOLOR;
          				fromMapPieceScript.whiteImages[ 3].color = VISAConst.WAYCOLOR;
     					break;
     				case 2:
     					toPiece.whiteImages[ 7].color = VISAConst.WAYCOLOR;
          				fromMapPieceScript.whiteImages[ 1].color = VISAConst.WAYCOLOR;
     					break;
     				default:
      					toPiece.whiteImages[ 3].color = VISAConst.WAYCOLOR;
      					fromMapPieceScript.whiteImages[ 5].color = VISAConst.WAYCOLOR;
      					break;
         		}
     			break;	
      		}
      	}
     }
     
    /// <summary>
    /// Returns false at the first sight card not on the way, and true for a map without sights.
    /// </summary>
    bool AllSightsAreVisited() {
     	foreach (var p in mapScripts) {
     		if (p.card.sightAtPlaceIdx >= 0 && !p.CardIsOnWay())
    			return(false);
    	}
     	return(true);
    }
    
    // Prüfung und Auswertung des Wegs
    void EvaluateWayLength() {
     	// Every check is counted, but the user's step count is stored only on the first one.
     	SetContinueBtnState(ContinueBtnState.invisible);
     	currentResult.NumWayChecks++;
     	if (currentResult.NumWayChecks == 1)
    		currentResult.NumStepsUserNeeded = numStepsUserNeeded;
    	var buttonDescriptions = new List<HeadAppButton.ButtonDescription>();
    	string txt;
    	int points = 0;
    	// Der vom Nutzer angegebene Weg ist zu lang
    	if (currentResult.NumStepsShortestWay + levelDescription.allowedWaylengthDiff < numStepsUserNeeded) {
     		// The retry button, offered only for a too-long way, resets the walk through the
     		// restartMapwalk state.
     		var restartButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.SYNC_ICON, TP.GetValue("Again Button"), 0f,
       			HeadAppButton.ButtonDescription.AutoContinueKind.AKmanual, HeadAppButton.ButtonDescription.Branding.Branded,
       			() => {
       			    instructionPanel.gameObject.SetActive(false);
    				SetContinueBtnState(ContinueBtnState.restartMapwalk);
        			OnContinueButtonClicked();
       			});
     		buttonDescriptions.Add(restartButtonDesc);
    		txt = string.Format(TP.GetValue("WayTooLong"), numStepsUserNeeded, currentResult.NumStepsShortestWay);
    		if (currentResult.NumWayChecks == 1)
    			points = -(numStepsUserNeeded - currentResult.NumStepsShortestWay) / 2;
    	} else {
    		// Finding a short enough way pays gamePointsPerItem on any check, not only the first.
    		txt = TP.GetValue("ShortestWayFound");
    		points = levelDescription.gamePointsPerItem;
    	}
    	// Continue Button anzeigen
    	var continueButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("Continue Button"), 10f,
    			HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
      			() => { 
            	    instructionPanel.gameObject.SetActive(false);
      			    StartCoroutine(WaitForEvaluateAndSaveResult());
                });
    	buttonDescriptions.Add(continueButtonDesc);
    	instructionPanel.ShowInstructionText(txt, InstructionPanelScript.HeadlineKind.HKfeedback,
           UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", buttonDescriptions);
        // Because points is nonzero here, MakeCoinFly uses it unchanged; the second argument only
        // marks a loss.
        if (points != 0)
    		MakeCoinFly(instructionPanel.transform as RectTransform, points < 0, points);
     }
     
     /// <summary>
     /// Defers saving to the end of the current frame.
     /// </summary>
     IEnumerator WaitForEvaluateAndSaveResult() {
         yield return(new WaitForEndOfFrame());
         EvaluateAndSaveResult();
     }
     
     // Überprüft ob der Mauszeiger des Nutzers auf einem bestimmten VISA-Spielteil liegt
     bool IsMouseOnPiece(Vector2 mousePos, VISACityMapPieceScript piece) {
        // Inclusive rectangle test from the panel's canvas position and size; a point on a border
        // shared by two cells matches the first in mapScripts order.
        var p = piece.dragDropPanel.GetPosition(CoordinateSystem.AsChildOfCanvas, false);
         var s = piece.dragDropPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
         var p2 = p + s;
         return mousePos.x >= p.x && mousePos.y >= p.y && mousePos.x <= p2.x && mousePos.y <= p2.y;
     }

     // Wird nach Ende der Pause aufgerufen und addiert die Pausendauer
    public void OnPauseFinished() {
      	// Convert.ToInt32 rounds the pause length to whole seconds, e.g. 12.6 s adds 13.
      	currentResult.PauseDuration += Convert.ToInt32(DateTime.Now.Subtract(pauseStartTime).TotalSeconds);
     	// DateTime.MinValue means "not paused" for OnPauseButtonClick and Update.
     	pauseStartTime = DateTime.MinValue;
      	WriteDebugLog("Pause ended");
    }

    // Stoppt und startet die Pausenmessung und blendet den Pausenbildschirm ein
    public void OnPauseButtonClick() {
     	// A second pause request while paused, or any request after time is over, is ignored.
     	if (trainingDurationIsOver || pauseStartTime > DateTime.MinValue) 
   	        return;
  		TP.Silence();
  		pauseStartTime = DateTime.Now;
   		// The pause screen runs until the session end time and calls OnPauseFinished when it
   		// closes.
   		unsplashImageLoader.ShowPauseImages(DS.TrainingEndTime, OnPauseFinished);
   		keyboardInput.SelectButton(endPauseButton);
  	}

    // Aufgabe abbrechen und zurück in das Menü wechseln
    public void OnBackButtonClicked() {
    	// The target scene is chosen from the Button on the currently selected UI object.
    	var btn = EventSystem.current.currentSelectedGameObject.GetComponent<Button>();
    	SceneFader.instance.LoadSceneBefore(btn, true);
    }
    
    // Hilfe-Panel anzeigen
    public void OnInstructionButtonClicked() {
    	// A second click closes an open panel instead of rebuilding it.
    	if (instructionPanel.gameObject.activeInHierarchy) {
    		instructionPanel.gameObject.SetActive(false);
    		return;
    	}
     	// The semicolon list is joined with blank lines, e.g. "A;B" gives the text of A, an empty
     	// line, then the text of B; starting from null works because C# concatenation treats null
     	// as empty.
     	lastInstructionsTextOrder = VISAConst.InstructionsTextOrder[levelDescription.instructionIdx];
    	var txtEntries = lastInstructionsTextOrder.Split(';');
    	string text = null;
    	for (int i = 0; i < txtEntries.Length; i++) {
    		text += TP.GetValue(VISPConst.INSTR_MARKER_START + txtEntries[i]);
    		if (i < txtEntries.Length - 1)
    			text += "\n\n";
    	}
    	var continueButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10f,
    			HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                () => { instructionPanel.gameObject.SetActive(false);});
    	instructionPanel.ShowInstructionText(text, InstructionPanelScript.HeadlineKind.HKinstruction, 
    	                       UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", continueButtonDesc);
    }
    
    // Fehlerhinweise anzeigen
    public void OnHelpButtonClicked() {
    	// Toggles like the instruction button, but builds the text from the help list with the
    	// help prefix.
    	if (instructionPanel.gameObject.activeInHierarchy) {
    		instructionPanel.gameObject.SetActive(false);
    		return;
    	}
    	var txtEntries = VISAConst.HelpOrder[levelDescription.instructionIdx].Split(';');
    	string text = null;
    	for (int i = 0; i < txtEntries.Length; i++) {
    		text += TP.GetValue(VISPConst.HELP_MARKER_START + txtEntries[i]);
    		if (i < txtEntries.Length - 1)
    			text += "\n\n";
    	}
    	var continueButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, TP.GetValueModuleGlobal("ToExercise"), 10f,
    			HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
                () => { instructionPanel.gameObject.SetActive(false);});
    	instructionPanel.ShowInstructionText(text, InstructionPanelScript.HeadlineKind.HKhelp, 
    	                       UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", continueButtonDesc);
    }
    
    // Speichern aller erfassten Nutzer-Daten und nächsten Schwierigkeitsgrad bestimmen
    void EvaluateAndSaveResult() {
    	// Per-minute activity is read and reset for this result.
    	instructionPanel.gameObject.SetActive(false);
    	currentResult.activity.Set(amScript.GetAndResetActionsPerMinute());
    	// The saver returns a level-change value whose integer selects the feedback marker;
    	// currentResultSaved stops EndTrainingAfterTime from saving the same result again.
    	var differenceLevelChange = DS.SwitchDifficulies_SaveResult(currentResult);
    	currentResultSaved = true;
    	var marker = LEVELCHANGE_MARKER_NAMES[(int)differenceLevelChange];
    	ShowFeedbackText(marker);
    }
    
    // Feedback auf Fertigstellung der Aufgabe anzeigen
    void ShowFeedbackText(string marker) {
    	// Once time is over, the given marker is replaced, so a null marker is allowed.
    	currentContinueButton.SetActive(false);
    	var buttonText = TP.GetValueModule("VIPLTrainingScene", "New Task Button Text");
    	var buttonIcon = GlobalConst.CONTINUE_ICON;
    	var headlineKind = InstructionPanelScript.HeadlineKind.HKgrading;
     	if (trainingDurationIsOver) {
     		marker = "MsgTimeOver";
    		buttonText = TP.GetValueModuleGlobal("TimeOverEnd");
    		buttonIcon = GlobalConst.CLOCK_ICON;
    		headlineKind = InstructionPanelScript.HeadlineKind.HKinformation;
    	}
     	var continueButtonDesc = new HeadAppButton.ButtonDescription(buttonIcon, buttonText, 10f,
    			HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, HeadAppButton.ButtonDescription.Branding.Branded,
    			() => { 
    			    if (trainingDurationIsOver) {
    			        DS.ForceTrainingSessionRestart();
                        SceneFader.instance.LoadScene("ModuleChoiceScene");
                    } else {
      			        StartNewLevel();
      			    }
    			   });
    	instructionPanel.gameObject.SetActive(true);
    	instructionPanel.ShowInstructionText(TP.GetValue(marker), headlineKind, 
    	                       UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", continueButtonDesc);
    }
    
    // Startet oder setzt die Sitzungsdauer zurück
    public void TrainingStartedMeasureTime() {
    	// A coroutine started by name can be stopped by that name, so calling this on each level
    	// restarts a single timer.
    	StopCoroutine("EndTrainingAfterTime");
    	// StartDT is set once per result and not overwritten on later calls.
    	if (currentResult != null && currentResult.StartDT == DateTime.MinValue)
    		currentResult.StartDT = DateTime.Now;
    	trainingDurationIsOver = false;
    	StartCoroutine("EndTrainingAfterTime");
     	WriteDebugLog("measurement of training duration started");
    }

    // Prüft, ob die gesamte Sitzung vorbei ist
    IEnumerator EndTrainingAfterTime() {
    	// hier muss erst mindestens einmal gewartet werden damit das Ende nicht gleich beim Start eintritt
    	yield return null;
    	// Polls once per second; after the end it shows the time-over message directly if the
    	// result is saved, otherwise saves first, which shows the same message because the flag is
    	// already set.
    	while (DateTime.Now < DS.TrainingEndTime)
    		yield return new WaitForSeconds(1);
    	WriteDebugLog("training duration: time is over");
    	trainingDurationIsOver = true;
    	if (currentResultSaved)
    		ShowFeedbackText(null);
    	else
    		EvaluateAndSaveResult();
    }

    // Animation um Punkte-Gewinn deutlicher sichtbar zu machen
    void MakeCoinFly(RectTransform sourceRT, bool wrong, int points = 0) {
    	// compose final coin animation for this task
    	var oldGamePoints = currentResult.GamePoints + DS.GamePoints;
    	int gamepointsDiff;
        if (points == 0) {
        	gamepointsDiff = levelDescription.gamePointsPerItem;
         	if (wrong)
        		gamepointsDiff = -gamepointsDiff / 2;
     	} else {
     		gamepointsDiff = points;
     	}
     	// correct negative animation values if they are too small according to existing points
     	if (oldGamePoints + gamepointsDiff < 0)
     		gamepointsDiff = -oldGamePoints;
	   	oldGamePoints += gamepointsDiff;
        showPointsAnim(gamepointsDiff, sourceRT);
    }
    
    // anzeigen einer Animation eines Punktezuwachs- oder -abzugs
  	protected void showPointsAnim(int pointsDifference, RectTransform coinStartRT)
     {
		// Clamps again so the total stays at zero or above, then books the change on the current
		// result before animating it.
		var oldGamePoints = currentResult.GamePoints + DS.GamePoints;
		int newGamePoints = oldGamePoints + pointsDifference;
		if (oldGamePoints + pointsDifference < 0)
			pointsDifference = -oldGamePoints;
     	
     	currentResult.GamePoints += pointsDifference;
		newGamePoints = currentResult.GamePoints + DS.GamePoints;
  		
    	// the target position is the exact postion of the cup currently not covered by the countup score text
    	var coinEndRT = coinCurrent.GetComponent<RectTransform>();
     	
		// compute the end postion from the right or left of screen dependent of coins position (must be childs of panel!)
     	var endingCanvasPosition = coinEndRT.GetPosition(CoordinateSystem.IgnoreAnchorsAndPivot, false);
     	var sizeCoinPanel = coinEndRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
     	var sizeCanvasOuter = myCanvas.gameObject.GetComponent<RectTransform>();
     	var sizeCanvasInner = sizeCanvasOuter.sizeDelta;
     	var sizeError = (sizeCoinPanel - sizeCanvasInner) / 2;
     	endingCanvasPosition += sizeError;
        var endingPosition = new Vector3(endingCanvasPosition.x, -endingCanvasPosition.y, 0f);
		if (CurrentPatient.neglectSide == HA_NeglectSide.nsRight)
    		endingPosition.x *= -1;
     	
		var sizeSourceBtn = coinStartRT.GetSize(CoordinateSystem.AsChildOfCanvas);
		// The start position is shifted the same way but keeps its y sign.
		var startingCanvasPosition = coinStartRT.GetPosition(CoordinateSystem.AsChildOfCanvas, false) + (sizeSourceBtn - sizeCanvasInner) / 2;
	 	Debug.Log(string.Format("Canvas W: {0} H: {1}    BtnPos X: {2} Y: {3}   CoinPos X: {4} Y: {5}", 
	 	                  sizeCanvasInner.x, sizeCanvasInner.y,
	 	                  startingCanvasPosition.x, startingCanvasPosition.y, 
	 	                  endingPosition.x, endingPosition.y));
	 	
  		var pointsMoverGO = Instantiate(pointsTextMoverPrefab);
      	pointsMoverGO.transform.SetParent(sizeCanvasOuter, false);
     	var pointsMover = pointsMoverGO.GetComponent<PointsTextMover>();
       	int level = VISADataSaver.instance.level + 1;
       	// The mover flies for 1.7 s toward the coin and updates the score text with the new total
       	// and the 1-based level.
       	StartCoroutine(pointsMover.showPointsAnim(startingCanvasPosition, endingPosition, pointsDifference, 
               newGamePoints, 1.7f, scoreTextCurrent, level, true));
     }

    // Umschalten wie die Navigationsbuttons betätigt werden können 
    void SetContinueBtnState(ContinueBtnState state, float autoContinueSeconds = 0) {
          // Only mapFillComplete keeps an auto-continue delay; invisible and restartMapwalk force
          // it to zero.
          continueBtnState = state;
          switch (continueBtnState) {
                    case ContinueBtnState.invisible:
                          currentContinueButton.SetActive(false);
                          autoContinueSeconds = 0f;
                          // The hidden state shows Headline04 on rotation levels and Headline01
                          // otherwise; each headline is spoken once per marker.
                          if (levelDescription.userNeedsToRotate)
                              SetHeadlineText("Headline04", 1);
                          else
                              SetHeadlineText("Headline01", 1);
                          break;
                    case ContinueBtnState.mapFillComplete:
                          // damit man nach dem Einfügen des Übungstokens eingeblendeten Hinweis stoppt
                          instructionPanel.gameObject.SetActive(false);
                          continueButtonText.text = TP.GetValueModuleGlobal("Continue Button");
                          currentContinueButton.SetActive(true);
                          SetHeadlineText("Headline03", 1);
                          break;
                    case ContinueBtnState.restartMapwalk:
                          continueButtonText.text = TP.GetValue("RestartWay");
                          currentContinueButton.SetActive(true);
                          autoContinueSeconds = 0f;
                          SetHeadlineText("Headline02", 1);
                          break;
          }
          continueButtonAutoContinue.enabled = autoContinueSeconds > 0;
        if (autoContinueSeconds > 0)
             continueButtonAutoContinue.RestartAutoContinue(autoContinueSeconds);
     }
     
   // Backend-Methdoe, die von mehreren Nutzer-Knöpfen ausgelöst wird und in Abhängigkeit des Knopf-Status ausgeführt wird
   public void OnContinueButtonClicked() {
    	// Ignored while the button is hidden or an instruction panel is open, which also gates the
    	// Space and Return keys in Update.
    	if (!currentContinueButton.activeInHierarchy || instructionPanel.isActiveAndEnabled)
   	        return;
   	        
   	// mögliche Aktionen abhängig vom gebenen Kontinue-Knopp-Status
    	switch (continueBtnState) {
   			case ContinueBtnState.invisible:
   			    break;
   			case ContinueBtnState.mapFillComplete:
    			// Hiding the button first means the user must change the map again before another
    			// check.
    			SetContinueBtnState(ContinueBtnState.invisible);
   				currentResult.NumInsertChecks++;
   				int numErrors = 0;
   				var gotErrorsBefore = (currentResult.NumWrongInsertedCards > 0 || 
   				                       currentResult.NumWrongRotatedCards > 0);
   				var aminCards = new List<AnimInfo>();
   				for (int i = 0; i < mapScripts.Count; i++) {
   				    // A result of 0 means the cell fits; -1 is counted as a wrong insertion and
   				    // any other value as a wrong rotation, but only when the result had no errors
   				    // before this check.
   				    int fitType = mapScripts[i].RotationToFit();
   					if (fitType == 0) {
   						if (mapScripts[i].WasInitiallyEmpty)
            				aminCards.Add(new AnimInfo(mapScripts[i].transform, false));
   						continue;
   					}
   					numErrors++;
   				    mapScripts[i].MarkCard(GlobalConst.HACOLOR_RED);
         			aminCards.Add(new AnimInfo(mapScripts[i].transform, true));
   					if (!gotErrorsBefore) {
  	    				if (fitType == -1)
    						currentResult.NumWrongInsertedCards++;
    					else
   	   					    currentResult.NumWrongRotatedCards++;
   					}
   				}
   				// Coins fly only on the first check; later checks pass null, so the callback
   				// follows after one frame.
   				if (currentResult.NumInsertChecks > 1)
         			aminCards = null;
   				if (numErrors == 0) {
   					StartCoroutine(ExecuteInsertPointsAnimation(aminCards, 
         				() => { 
       				          SetContinueBtnState(ContinueBtnState.restartMapwalk);
  							  OnContinueButtonClicked();
                            }));
     			} else {
     				StartCoroutine(ExecuteInsertPointsAnimation(aminCards, 
      				() => { 
      				    string txt;
      				    // With several errors the count is placed into the WrongCards text, e.g. 3
      				    // wrong cards.
      				    if (numErrors > 1)
          					txt = string.Format(TP.GetValue("WrongCards"), numErrors);
      				    else
        					txt = TP.GetValue("WrongCard");
       					txt += "\n\n" + TP.GetValue("WrongCardAdd");
         				var continueButtonDesc = new HeadAppButton.ButtonDescription(GlobalConst.CONTINUE_ICON, 
                                          TP.GetValue("WrongCardBtn"), 5f,
    			                          HeadAppButton.ButtonDescription.AutoContinueKind.AKafterInstruction, 
                                          HeadAppButton.ButtonDescription.Branding.Branded,
                                          () => { instructionPanel.gameObject.SetActive(false);});
    					instructionPanel.ShowInstructionText(txt, InstructionPanelScript.HeadlineKind.HKfeedback, 
    		                              UserDataSaver.instance.choosenUser.patient.speech == "ko-KR", continueButtonDesc);
                      }));
    		    }
    		    break;
      		case ContinueBtnState.restartMapwalk:
       			// Route walking removes the spare pieces, locks every cell, resets the way
       			// colours, and shows the token on the start cell only.
       			DestroyAllChilds(cityMapPiecesPanel);
  		        if (CurrentParam.UseWaylengthTask) {
    			    // The shortest way counts the steps needed to reach every sight.
    			    currentResult.NumStepsShortestWay = currentTask.numMinSightsSteps;
    			    numStepsUserNeeded = 0;
     			    foreach (VISACityMapPieceScript piece in mapScripts) {
   					    piece.isDragable = false;
     					piece.AllowRotate = false;
    					piece.travelMode = true;
    					piece.ResetWaysToColor(Color.white);
    					if (piece.card.isStartPoint)
    						piece.MarkCard(VISAConst.WAYCOLOR);
    					piece.ShowToken = piece.card.isStartPoint;
    					piece.ShowOnewayArrows();
 					}
   				} else {
    				// Without the way task the result is saved at once with zero steps.
    				instructionPanel.gameObject.SetActive(false);
    				currentResult.NumStepsShortestWay = 0;
    				currentResult.NumStepsUserNeeded = 0;
    				StartCoroutine(WaitForEvaluateAndSaveResult());
  				}
       	  		break;
      	}
    }
     
     // Punkteanimation für alle eingefügten Einzelteile abspielen
    IEnumerator ExecuteInsertPointsAnimation(List<AnimInfo>aminCardsList, System.Action finishedCallback) {
         // An empty or null list just waits one frame; otherwise coins start 0.25 s apart, e.g.
         // four cards take about one second before the callback.
         if (aminCardsList == null || aminCardsList.Count == 0) {
             yield return null;
         } else {
            foreach (var aminInfo in aminCardsList) {
         		MakeCoinFly(aminInfo.rt, aminInfo.error);
      			yield return new WaitForSeconds(0.25f);
             }
    	 }
         finishedCallback();
    }

    private void Update() {
		// Space or Return act as the continue button; keypad Enter or Minus toggle the pause.
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return)) {
             OnContinueButtonClicked();
        } else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Minus)) {       
     		if (pauseStartTime == DateTime.MinValue) {
     			OnPauseButtonClick();
     		} else {
                unsplashImageLoader.OnEndPauseButtonClicked();
     		}
     	}
        // Prüfung ob Spieloberfläche der Karte ihre Größe geändert hat und angepasst werden muss
        var panelSize = cityMapPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        if (oldCityMapPanelSize != panelSize && cityMapPanelGLG != null) {
            oldCityMapPanelSize = panelSize;
    		var minMargin = 20;
    		// determine limits, is card panel smaller than card piece panel: height or with
            var maxPieceHeightFromCityMap = (panelSize.y - minMargin) / levelDescription.mapHeigth;
            var maxPieceWidthFromCityMap = (panelSize.x - minMargin) / levelDescription.mapWidth;
            var sizePiecesPanel = cityMapPiecesPanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
    		var panelPieceHeight = (panelSize.y - minMargin) / 4 - cityMapPiecesPanelGLG.spacing.y;
            var panelPieceWidth = sizePiecesPanel.x - minMargin;
            // compute minimum of hight and with as pieces must be quadartic
            var size = Mathf.Min(maxPieceHeightFromCityMap, maxPieceWidthFromCityMap, panelPieceHeight, panelPieceWidth);
 		    cityMapPanelGLG.cellSize = new Vector2(size, size);
    		cityMapPiecesPanelGLG.cellSize = new Vector2(size, size);
      	}
    }
       
     // Backend-Variablen
    VISATask currentTask;
    HA_VISA_Result currentResult;
    /// <summary>
    /// False from the creation of a result until it is saved.
    /// </summary>
    bool currentResultSaved;
    ActivityMeasurementScript amScript;
    VISA_LevelDescription levelDescription;

    // LayoutGroups für Skalierung der Karten und Spielteile in Abhängigkeit des sichbaren Inhalts
    GridLayoutGroup cityMapPanelGLG;
    GridLayoutGroup cityMapPiecesPanelGLG;

	// Diverse Event-Handler, Helfer und Zähler
    private Vector2 oldCityMapPanelSize = Vector2.zero;
   	string lastInstructionsTextOrder;
    TextMeshProUGUI scoreTextCurrent;
    GameObject coinCurrent;
    GameObject currentHelpButton;
    GameObject currentContinueButton;
    AutoContinueButton continueButtonAutoContinue;
    DateTime pauseStartTime = DateTime.MinValue;
    TextMeshProUGUI continueButtonText;
 	List<VISACityMapPieceScript> mapScripts;
 	List<VISACityMapPieceScript> pieceScripts;
 	/// <summary>
 	/// Token moves since the route was last restarted.
 	/// </summary>
 	int numStepsUserNeeded;
   	/// <summary>
   	/// Counts per headline marker how often it was shown.
   	/// </summary>
   	Dictionary<string, int> numSpokenDict = new Dictionary<string, int>();
 	private enum ContinueBtnState {invisible, endOfMemorize, mapFillComplete, memorizedInserted, restartMapwalk, endMapwalk};
 	ContinueBtnState continueBtnState;
 	
    // Text-Marken für eine sprachliche Rückmeldung der Schwierigkeits-Änderung auf Abschluss der Aufgabe
 	static readonly string[] LEVELCHANGE_MARKER_NAMES = new string[]{"MsgDiffStay", "unused", "MsgDiffStayWithErrors", "unused", "unused", "unused", "MsgDiffUpNV", "MsgDiffDownNV", "MsgMaxReached", "MsgMinReached"};
    /// <summary>
    /// Pairs a cell's RectTransform with whether its coin shows a loss; the cast throws
    /// InvalidCastException for a transform that is not a RectTransform.
    /// </summary>
    class AnimInfo {
    	public RectTransform rt;
    	public bool error;
    	public AnimInfo(Transform art, bool aerror) {
    	  	rt = (RectTransform)art;
    	  	error = aerror;
    	}
    }
}
