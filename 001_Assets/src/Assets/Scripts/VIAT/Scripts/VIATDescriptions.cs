/*
 * Describes VIAT levels and builds the item sequence a run shows. VIAT_LevelDescription parses one
 * semicolon-separated level string into numeric settings and derives the order of instruction
 * slides from them. VIATTask reads the current level description from VIATDataSaver.instance,
 * which must be set before a task is built. It picks random subsets of shapes, colors and fill
 * types, decides which of three attributes define a target and which one is inverted, and
 * generates items with CreateItems. It then shuffles and spreads the targets and marks the points
 * where a target attribute is swapped for the rest of the list. VIAT_LevelAvailable keeps one flag
 * per result level and reads and writes it as a JSON array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//=====================================================================
public class VIAT_LevelDescription{
	public int numItems;
	public int screenTime;
	public int numItemsOnScreen;
	public int numColors;
	public int numShapes;
	public int numPatterns; // 0 = no patterns
	public int numTargets;
	public bool withUnmatch;
	public int numTargetKinds;
	public int levelDownPercent;
	public int levelUpPercent;
    public int helpTextNo;
    public int numItemChanges;
    public VIAT_LevelDescription(string s){
        // Fields are read by position. Int32.Parse accepts leading zeros, so "064" gives 64, and
        // it throws FormatException on a non-numeric part.
        string[] split = s.Split(';');
        if (split.Length != 13) {
			throw new ArgumentOutOfRangeException("VIAT_LevelDescription hasn't 13 parts");
        }
        numItems = Int32.Parse(split[0]);
        screenTime = Int32.Parse(split[1]);
        numItemsOnScreen = Int32.Parse(split[2]);
        numColors = Int32.Parse(split[3]);
        numShapes = Int32.Parse(split[4]);
        numPatterns = Int32.Parse(split[5]);
        numTargets = Int32.Parse(split[6]);
        // Any value above zero turns unmatch on.
        withUnmatch = Int32.Parse(split[7]) > 0;
        numTargetKinds = Int32.Parse(split[8]);
        levelDownPercent = Int32.Parse(split[9]);
        levelUpPercent = Int32.Parse(split[10]);
        helpTextNo = Int32.Parse(split[11]);
        numItemChanges = Int32.Parse(split[12]);
	}//constructor
	//===========
	public string InstructionsTextOrder() {
		// Builds a slide code list ending in "End". One target, no patterns, no unmatch and no
		// item changes give "00;02;04;05;End". Two targets with patterns, unmatch, two target
		// kinds and item changes give "01;03a;07;08;05;06;End".
		string out_s = null;
		string sub_s = null;
		//===========
		// erster part
		if(numTargets == 1) {
			out_s = "00;";
		} else {
			out_s = "01;";
			// With a single target, sub_s stays null, and concatenating a null string adds
			// nothing, so the second code has no suffix.
			sub_s = "a"; // create a sub enum Values "xxxa"
		}
		//===========
		if(numPatterns == 0) {
			out_s += "02"+sub_s+";";
		} else {
			out_s += "03"+sub_s+";";
		}
        //=========== 
        if(!withUnmatch) {
			out_s += "04;";
		} else {
			out_s += "07;";
			// Only the value 2 picks slide 08; any other number of target kinds, including 0 and
			// 3, gives 09.
			if(numTargetKinds == 2) {
				out_s += "08;";
			} else {
				out_s += "09;";
			}
		}
        //===========
        out_s += "05;";
        if (numItemChanges > 0) {
            out_s += "06;";
        }
        //===========
        out_s += "End";
		return(out_s);
	}//InstructionsTextOrder
	//===========
}//class
//=====================================================================
public class VIATItem {
	public Shapes2D.ShapeType shapeType;
    public Shapes2D.ShapeType shapeTypeToSwap;
    public bool swapShapeType;
    public Shapes2D.PolygonPreset polygonPreset;
	public Shapes2D.FillType fillType;
    public Shapes2D.FillType fillTypeToSwap;
    public bool swapFillType;
    public int fillColorIdx;
    public int fillColorIdxToSwap;
    public bool swapFillColorIdx;
    public bool isTarget;
    public Color fillColor {
        get {
            // Index -1 gives white and -2 gives gray; any other value must be a valid index into
            // VIATConst.ItemColors. Reading the -2 case also writes 4 into fillColorIdx.
            if (fillColorIdx == -1) {
                return Color.white;
            }
            if (fillColorIdx == -2) {
                fillColorIdx = 4;
                return Color.gray;
            }
            return VIATConst.ItemColors[fillColorIdx];
        }//get
    }//fillColor
    //===============================================================
	// constructor used by VIAT_Designer
	public VIATItem(Shapes2D.ShapeType aShapeType, Shapes2D.PolygonPreset aPolygonPreset, Shapes2D.FillType aFillType, int aFillColorIdx, bool aIsTarget = false){
		shapeType = aShapeType;
		polygonPreset = aPolygonPreset;
		fillType = aFillType;
		fillColorIdx = aFillColorIdx;
		isTarget = aIsTarget;
	}//constructor
	//===============================================================
	public VIATItem(VIATItem other) {
		// Each copied field is an enum, bool or int, so the new item shares no state with other.
		shapeType = other.shapeType;
        shapeTypeToSwap = other.shapeTypeToSwap;
        swapShapeType = other.swapShapeType;
        polygonPreset = other.polygonPreset;
        fillType = other.fillType;
        fillTypeToSwap = other.fillTypeToSwap;
        swapFillType = other.swapFillType;
        fillColorIdx = other.fillColorIdx;
        fillColorIdxToSwap = other.fillColorIdxToSwap;
        isTarget = other.isTarget;
    }//constructor
}//class
//=====================================================================
public class VIATTask {
    public List<VIATItem> items;
    VIAT_LevelDescription levelDescription;
    public bool[] useTarget;
    public bool[] unmatchTarget;
    public Shapes2D.ShapeType shapeTarget;
    public int fillColorIdxTarget;
    public Shapes2D.FillType fillTypeTarget;
    List<Shapes2D.ShapeType> shapesToUse;
    List<Shapes2D.ShapeType> shapesToExchange;
    List<int> fillColorIdxsToUse;
    List<int> fillColorIdxsToExchange;
    List<Shapes2D.FillType> fillTypesToUse;
    List<Shapes2D.FillType> fillTypesToExchange;
    //==================================
    public VIATTask(int numItems, int numItemChanges, int numItemsOnScreen) {
        //----------
        levelDescription = VIATDataSaver.instance.LevelDescription;
        //----------
        shapesToUse = new List<Shapes2D.ShapeType>();
        shapesToExchange = new List<Shapes2D.ShapeType>();
        //----------
        shapesToUse.Add(Shapes2D.ShapeType.Ellipse);
        shapesToUse.Add(Shapes2D.ShapeType.Rectangle);
        shapesToUse.Add(Shapes2D.ShapeType.Triangle);
        shapesToUse.Add(Shapes2D.ShapeType.Polygon);
        //-----
        while(shapesToUse.Count > levelDescription.numShapes) {
            int idx = UnityEngine.Random.Range(0, shapesToUse.Count);
            shapesToExchange.Add(shapesToUse[idx]);
            shapesToUse.RemoveAt(idx);
        }//while
        //---------- colors
        fillColorIdxsToUse = new List<int> { 0, 1, 2, 3 };
        fillColorIdxsToExchange = new List<int>();
        //-----
        while(fillColorIdxsToUse.Count > levelDescription.numColors) {
            int idx = UnityEngine.Random.Range(0, fillColorIdxsToUse.Count);
            fillColorIdxsToExchange.Add(fillColorIdxsToUse[idx]);
            fillColorIdxsToUse.RemoveAt(idx);
        }//while
        //----------
        fillTypesToUse = new List<Shapes2D.FillType>();
        fillTypesToExchange = new List<Shapes2D.FillType>();
        //----------
        if (levelDescription.numPatterns == 0) {
            fillTypesToUse.Add(Shapes2D.FillType.Gradient);
        } else {
            fillTypesToUse.Add(Shapes2D.FillType.Stripes);
            fillTypesToUse.Add(Shapes2D.FillType.CheckerBoard);
            fillTypesToUse.Add(Shapes2D.FillType.Grid);
            fillTypesToUse.Add(Shapes2D.FillType.Texture);
            //-----
            while (fillTypesToUse.Count > levelDescription.numPatterns) {
                int idx = UnityEngine.Random.Range(0, fillTypesToUse.Count);
                fillTypesToExchange.Add(fillTypesToUse[idx]);
                fillTypesToUse.RemoveAt(idx);
            }//while
        }
        //==================== determine targets ==========
        useTarget = new bool[] { true, true, true };
        unmatchTarget = new bool[3];
        //----------
        if (levelDescription.numTargets < 3) {
            int maxGetRandom; 
            if (levelDescription.numPatterns == 0) {
                maxGetRandom = 2;
            } else {
                maxGetRandom = 3;
            }//if
            //----------
            switch (UnityEngine.Random.Range(0, maxGetRandom)) {
                case 0:
                    useTarget[1] = false;
                    useTarget[2] = false;
                    break;
                case 1:
                    useTarget[0] = false;
                    useTarget[2] = false;
                    break;
                default:
                    useTarget[0] = false;
                    useTarget[1] = false;
                    break;
            }//switch
            // if 2 targets are required -> switch on the unchecked target by random
            if (levelDescription.numTargets == 2) {
                // Without patterns, fill type is never available as a target, so two targets means
                // shape and color.
                if (levelDescription.numPatterns == 0) { // if there are no patterns, all remaining targets are switched on
                    useTarget[0] = useTarget[1] = true;
                } else {
                    // Keeps the randomly chosen kind and adds one of the other two with equal
                    // chance.
                    if (useTarget[0]) {  // switch on 2 out of 3
                        if (UnityEngine.Random.Range(0, 2) == 0) {
                            useTarget[1] = true;
                        } else {
                            useTarget[2] = true;
                        }//if random
                    } else if (useTarget[1]) {
                        if (UnityEngine.Random.Range(0, 2) == 0) {
                            useTarget[0] = true;
                        } else {
                            useTarget[2] = true;
                        }//if random
                    } else { // last combination left 0 and 1
                        if (UnityEngine.Random.Range(0, 2) == 0) {
                            useTarget[0] = true;
                        } else {
                            useTarget[1] = true;
                        }//if random
                    }//if
                }//if patterns
            }//if levelDescription
        }//if
         //----------
        if (useTarget[0]) {
            shapeTarget = shapesToUse[UnityEngine.Random.Range(0, shapesToUse.Count)];
        }//if
        //----------
        if (useTarget[1]) {
            fillColorIdxTarget = fillColorIdxsToUse[UnityEngine.Random.Range(0, fillColorIdxsToUse.Count)];
        }//if
        //----------
        if (useTarget[2]) {
            fillTypeTarget = fillTypesToUse[UnityEngine.Random.Range(0, fillTypesToUse.Count)];
        }//if
        //---------- find out which target shall be unmatched
        if (levelDescription.withUnmatch) {
            // One of the active kinds is chosen to be inverted: in CreateItems, an item counts as
            // a target only if it differs from the target value in that kind.
            List<int> unmatchList = new List<int>();
            for(int i = 0; i < useTarget.Length; i++) {
                if (useTarget[i]) {
                    unmatchList.Add(i);
                }//i
            }//i
            int shapeTargetIndex = unmatchList[UnityEngine.Random.Range(0, unmatchList.Count)];
            unmatchTarget[shapeTargetIndex] = true;
        }//if witUnmatch
        //========== create items
        items = CreateItems(numItems);
        //----------
        HAExtensionMethods.HAExtensions.MultiListShuffle(items);
        // After the shuffle, each run of three consecutive targets is broken up. Its third item is
        // swapped with the second item of the first later pair of non-targets; if no such pair
        // follows, the run stays.
        for(int i = 0; i < items.Count - 2; i++) {
            if(items[i].isTarget && items[i+1].isTarget && items[i + 2].isTarget) {
                for (int j = i + 3; j < items.Count - 1; j++) {
                    if(!items[j].isTarget && !items[j+1].isTarget) {
                        VIATItem helper = items[j + 1];
                        items[j + 1] = items[i + 2];
                        items[i + 2] = helper;
                        break;
                    }//if
                }//j
            }//if
        }//i

        //==================== create itemChanges ========
        // itemChange = swap shapeType, fillType or fillColorIdx
        if (numItemChanges > 0){
            // preparation: block size
            int numItemChangeItems = numItemChanges * numItemsOnScreen;
            // Worked example with 156 items, 3 changes and 12 items on screen. 36 items belong to
            // change zones and 120 remain, so each block is 120 / 4 = 30 items. Blocks then start
            // at 0, 42 and 84, and the changes fall at indices 30, 72 and 114.
            int numNonItemChangedItems = numItems - numItemChangeItems;
            int blockSizeWithTarget = numNonItemChangedItems / (numItemChanges + 1);
            UnityEngine.Debug.Log(String.Format("numGabItems: {0},numNonGabItems: {1},blockSizeWithTarget: {2}",numItemChangeItems,numNonItemChangedItems, blockSizeWithTarget));
            // ensure that targets are not on the itemChange position
            VIATItem helper;
            for (int i = 0; i < numItemChanges; i++) {
                // The first inner loop clears targets from the half screen right after the block,
                // swapping them with random non-targets inside the block. After the shift, the
                // second loop clears the half screen before the next block, using non-targets from
                // that block. With the numbers above, indices 30 to 41 end up free of targets.
                int blockStart = i * (blockSizeWithTarget + numItemsOnScreen);
                int blockEnd = blockStart + blockSizeWithTarget;
                //----------
                for (int j = 0; j < numItemsOnScreen / 2; j++) {
                    int index_j = blockEnd + j;
                    if (items[index_j].isTarget) {
                        int otherIndex;
                        do {
                            // The do loop repeats until it draws a non-target, so the block range
                            // must contain at least one.
                            otherIndex = UnityEngine.Random.Range(blockStart, blockEnd);
                        } while (items[otherIndex].isTarget);
                        helper = items[index_j];
                        items[index_j] = items[otherIndex];
                        items[otherIndex] = helper;
                    }//if isTarget
                }//j
                //----------
                blockStart += blockSizeWithTarget + numItemsOnScreen;
                blockEnd += blockSizeWithTarget + numItemsOnScreen;
                //----------
                for (int j = 0; j < numItemsOnScreen / 2; j++) {
                    int index_j = blockStart - j - 1;
                    if (items[index_j].isTarget) {
                        int otherIndex;
                        do {
                            otherIndex = UnityEngine.Random.Range(blockStart, blockEnd);
                        } while (items[otherIndex].isTarget);
                        helper = items[index_j];
                        items[index_j] = items[otherIndex];
                        items[otherIndex] = helper;
                    }//if isTarget
                }//j
            }//i
            //==========
            //---------- save reference items
            Shapes2D.ShapeType helper_shapeTarget = shapeTarget;
            // The change loop below rewrites the three target fields. Their starting values are
            // saved here and restored afterwards, so the public target fields describe the targets
            // at the start of the run.
            int helper_fillColorIdxTarget = fillColorIdxTarget;
            Shapes2D.FillType helper_fillTypeTarget = fillTypeTarget;
            //=====
            for (int i = 0; i < numItemChanges; i++) {
                // Stops early when no kind can change any more; otherwise the random retry loop
                // below would never find one.
                if (!CanChangeKind(0) && !CanChangeKind(1) && !CanChangeKind(2)) {
                    break;
                }//if
                int rnd = UnityEngine.Random.Range(0, 3);
                // find an changing kind where targets are used, not unmatched and have something to exchange
                while (!CanChangeKind(rnd)) {
                    rnd = UnityEngine.Random.Range(0, 3);
                }//while
                //=========
                int itemChangeIndex = (blockSizeWithTarget * (i + 1)) + (numItemsOnScreen * i);
                switch (rnd) {
                    //---------- shape mark      
                    case 0:
                        items[itemChangeIndex - 1].swapShapeType = true;
                        items[itemChangeIndex - 1].shapeTypeToSwap = shapesToExchange[0];
                        //-----
                        for(int j = itemChangeIndex; j < items.Count; j++) {
                            // Every later item that had the old target shape is given the new one,
                            // so items that matched the target still match after the swap.
                            if (items[j].shapeType == shapeTarget) {
                                items[j].shapeType = shapesToExchange[0];
                            }//if
                        }//j
                        //----- exchange used and loss
                        shapesToExchange.Add(shapeTarget);
                        // The old target has just been appended to the pool; the first pool entry
                        // now becomes the target and is removed. Successive changes of the same
                        // kind therefore cycle through the pool.
                        shapeTarget = shapesToExchange[0];
                        shapesToExchange.RemoveAt(0);
                        break;
                    //---------- color mark
                    case 1:
                        items[itemChangeIndex - 1].swapFillColorIdx = true;
                        items[itemChangeIndex - 1].fillColorIdxToSwap = fillColorIdxsToExchange[0];
                        //-----
                        for (int j = itemChangeIndex; j < items.Count; j++) {
                            if (items[j].fillColorIdx == fillColorIdxTarget) {
                                items[j].fillColorIdx = fillColorIdxsToExchange[0];
                            }//if
                        }//j
                        //----- exchange used and loss
                        fillColorIdxsToExchange.Add(fillColorIdxTarget);
                        fillColorIdxTarget = fillColorIdxsToExchange[0];
                        fillColorIdxsToExchange.RemoveAt(0);
                        break;                        
                    //---------- texture mark
                    case 2:
                        items[itemChangeIndex - 1].swapFillType = true;
                        items[itemChangeIndex - 1].fillTypeToSwap = fillTypesToExchange[0];
                        //-----
                        for (int j = itemChangeIndex; j < items.Count; j++) {
                            if (items[j].fillType == fillTypeTarget) {
                                items[j].fillType = fillTypesToExchange[0];
                            }//if
                        }//j
                        //----- exchange used and loss
                        fillTypesToExchange.Add(fillTypeTarget);
                        fillTypeTarget = fillTypesToExchange[0];
                        fillTypesToExchange.RemoveAt(0);
                        break;
                }//switch
            }//i
            //----- restore reference items
            shapeTarget = helper_shapeTarget;
            fillColorIdxTarget = helper_fillColorIdxTarget;
            fillTypeTarget = helper_fillTypeTarget;
        }//if
        //==========
        string x = String.Empty;
        // Builds a debug listing of each index, its target flag and any swap marker, which is
        // written to the Unity console.
        for(int i = 0; i < items.Count; i++) {
            x += i.ToString() + " " + items[i].isTarget.ToString() + "\n";
            if (items[i].swapShapeType) {
                x += "swapShapeType";
            } else if (items[i].swapFillColorIdx) {
                x += "swapFillColorIdx";
            } else if (items[i].swapFillType) {
                x += "swapFillType";
            }
        }//i
        Debug.Log(x);
    }//constructor
    //==============================================================
    private bool CanChangeKind(int kind) {
        // A kind can change only if it is active and not inverted; shape and fill type also need a
        // non-empty exchange pool.
        if (!useTarget[kind] || unmatchTarget[kind]) {
            return false;
        }//if
        if (kind == 0) {
            return shapesToExchange.Count > 0;
        }//if
        if (kind == 2) {
            return fillTypesToExchange.Count > 0;
        }//if
        return true;
    }//CanChangeKind
    //==============================================================
	List<VIATItem> CreateItems(int count) {
		List<VIATItem> items = new List<VIATItem>();
        // An empty list is returned before the do loop, which would otherwise add at least one
        // item.
        if(count == 0) {
            return items;
        }//if
		//--------------------
		int shapeIdx = 0;
		int colorIdx = 0;
		int patternIdx = 0;
		//--------------------
		// TargetCount is approx. 15% of items
		int TargetCount = 0;
		int numTargets = 0;

        // About 15 percent, rounded to the nearest integer: 64 items give 9.6 and so 10 targets,
        // and 156 items give 23.4 and so 23.
        numTargets = Mathf.RoundToInt((float)count * 15f / 100);
        //-----
        do {
            //-----
            Shapes2D.ShapeType shapeType = shapesToUse[shapeIdx];
            // The three indices advance like an odometer: shape fastest, then color, then fill
            // type, each wrapping to 0. Items therefore cycle through every combination in a fixed
            // order.
            int fillColorIdx = fillColorIdxsToUse[colorIdx];
            Shapes2D.FillType fillType = fillTypesToUse[patternIdx];
            // For each active kind the value must equal its target, except for the inverted kind,
            // where it must differ; != between bools acts as exclusive or. Inactive kinds do not
            // constrain.
            bool isTarget = (
                    (
                        (!useTarget[0] || (shapeType == shapeTarget) != unmatchTarget[0])  && // Unmatch
                        (!useTarget[1] || (fillColorIdx == fillColorIdxTarget) != unmatchTarget[1]) &&
                        (!useTarget[2] || (fillType == fillTypeTarget) != unmatchTarget[2])
                    ));
            //-----
            items.Add(new VIATItem(shapeType, Shapes2D.PolygonPreset.Pentagon, fillType, fillColorIdx, isTarget));
            //-----
            if (isTarget) {
                TargetCount++;
            }//if
            if (++shapeIdx >= shapesToUse.Count) {
                shapeIdx = 0;
                if (++colorIdx >= fillColorIdxsToUse.Count) {
                    colorIdx = 0;
                    if (++patternIdx >= fillTypesToUse.Count) {
                        patternIdx = 0;
                    }//if
                }//if
            }//if
        } while (items.Count < count || TargetCount < numTargets);
        // -----
        int i = 0;
        // Generation continues past count until enough targets exist, so the list can be longer
        // than requested. The surplus is removed from the front, skipping targets, so only
        // non-targets are dropped.
        while (items.Count > count) {
            if (items[i].isTarget) {
                i++;
            } else {
                items.RemoveAt(i);
            }//if
        }//while
        return(items);
	}//CreateItems

}//class
//=====================================================================
public class VIAT_LevelAvailable {
    /// <summary>
    /// Holds one flag per result level. NUM_RESULT_LEVELS is 14, the same as the number of strings
    /// in VIATConst.Levels.
    /// </summary>
    bool[] available;
    //=====================================
    void SetToDefault() {
        for (int i=0;i<VIATConst.NUM_RESULT_LEVELS;i++) {
            available[i] = false;
        }//for i
        // By default only the first level is available.
        available[0] = true;
    }//SetToDefault
    //=====================================
    public bool this[int diffi] {
        // There is no range check beyond the array's own; an index outside 0 to 13 throws
        // IndexOutOfRangeException.
        get { return available[diffi]; }
        set { available[diffi] = value; }
    }//indexer
    //=====================================
    public bool SetAllValues(VIAT_LevelAvailable other) {
        bool is1;
        bool is2;
        bool isChanged = false;
        // Copies each flag from other and returns true if at least one differed; identical flags
        // leave the array untouched and return false.
        for (int i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++) {
            is1 = other[i];
            is2 = available[i];
            if (is1 != is2) {
                isChanged = true;
                available[i] = is1;
            }//if
        }//for i
        return isChanged;
    }//SetAllValues
    //=====================================
    public void ToJson(LitJson.JsonWriter writer){
        // Writes the flags as a JSON array of 14 booleans in level order; FillFromJsonData reads
        // them back by the same positions.
        writer.WriteArrayStart();
        for (int i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++) {
            writer.Write(available[i]);
        }//for i
        writer.WriteArrayEnd();
    }//ToJson
    //=====================================
    public VIAT_LevelAvailable() {
        available = new bool[VIATConst.NUM_RESULT_LEVELS];
        SetToDefault();
    }//constructor
    //=====================================
    void FillFromJsonData(LitJson.JsonData jsonData) {
        for (int i = 0; i < VIATConst.NUM_RESULT_LEVELS; i++) {
            // jsonData must be an array of at least 14 boolean entries, which are read by
            // position.
            available[i] = (bool)jsonData[i];
        }//for i
    }//FillFromJsonData
    //=====================================
    public VIAT_LevelAvailable(LitJson.JsonData jsonData) {
        available = new bool[VIATConst.NUM_RESULT_LEVELS];
        FillFromJsonData(jsonData);
    }//constructor
    //=====================================
    public VIAT_LevelAvailable(string jsonStr) {
        available = new bool[VIATConst.NUM_RESULT_LEVELS];
        // Parses the string with LitJson, then fills the flags the same way as the JsonData
        // constructor.
        LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }//constructor
}//class
