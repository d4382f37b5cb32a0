/*
 * Runs a sentence-building drag exercise. Each variant holds three sentences, each split at '-'
 * into two or three parts. The left columns become draggable tiles, and the last column stays
 * fixed as text. FillExercises parses and shuffles every variant, and ShowExercise takes the first
 * one, requests images for its parts, and builds the headline, directions, drop targets, tiles and
 * finish button. DoDropObject accepts a drop by comparing column fields in the object names.
 * OnFinishedButtonClicked grades the tiles by their vertical order, shows the correct sentences
 * and reports a percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using HAExtensionMethods;

public class Area3Exercise14Script : CommonAreaExerciseScript
{
	/// <summary>
	/// Parsed variant: colParts[col][row] holds the displayed text and sortIndexes[col][row] the
	/// sentence index the part came from. solutions keeps the sentences unshuffled, in input order,
	/// with dashes turned into spaces.
	/// </summary>
	private class A3E14Variant : CommonVariant
	{
		public int numCols;
		public List<List<string>> colParts = new List<List<string>>();
		public List<string> solutions = new List<string>();
		public List<List<int>> sortIndexes = new List<List<int>>();

		public A3E14Variant(string aVariant, int exerciseNo, Area3Exercise14Script aParent) : base(aVariant, aParent)
		{
			List<string> lineList = TextParser.TrimAndEraseEmpty(
				new List<string>(aVariant.Split(';')));
			// Exactly three non-empty ';'-separated sentences are required; the exception is
			// caught in FillExercises, which drops the variant.
			if (lineList.Count != NUM_SENTENCES)
				throw new IndexOutOfRangeException(parent.SaveError(NUM_SENTENCES + " sentences needed at task: " + aVariant));
			
			// Exercise 14 uses two columns; every other exercise number uses three.
			numCols = exerciseNo == 14 ? 2 : 3;
			for (int i = 0; i < numCols; i++)
			{
				colParts.Add(new List<string>());
				sortIndexes.Add(new List<int>());
			}

			for (int ls = 0; ls < lineList.Count; ls++)
			{
				string line = lineList[ls].Trim();

				//if we have second version markers and only one or none ' - ' is contained
				string erasedLine = TextMarker.DeleteEverythingBetween(line, TextParser.SECOND_VERSION_START_MARKER, TextParser.SECOND_VERSION_END_MARKER);
				if (line != erasedLine)
					line = erasedLine;

				// The solution text keeps the spacing around each dash, so "The cat - sleeps"
				// becomes "The cat   sleeps".
				char[] lineChars = line.ToCharArray();
				for (int i = 0; i < lineChars.Length; i++)
				{
					if (lineChars[i] == '-')
						lineChars[i] = ' ';
				}
				string cleanedLine = new string(lineChars);
				solutions.Add(cleanedLine);

				// This check runs after the solution was added, but a throw discards the whole
				// variant, so the partial list is never used.
				if (string.IsNullOrEmpty(line))
					throw new IndexOutOfRangeException(parent.SaveError("empty sentence found: " + aVariant));

				// Empty pieces are dropped, so "A - - B" still yields two parts; a hyphen inside a
				// word adds a part and fails the count check below.
				List<string> thisSentList = new List<string>(line.Split('-'));
				for (int i = 0; i < thisSentList.Count;)
				{
					thisSentList[i] = thisSentList[i].Trim();
					if (string.IsNullOrEmpty(thisSentList[i]))
						thisSentList.RemoveAt(i);
					else
						i++;
				}
				if (thisSentList.Count != numCols)
					throw new IndexOutOfRangeException(parent.SaveError("not enough parts, '-' not found or wrong position: " + line));
				for (int col = 0; col < numCols; col++)
				{
					colParts[col].Add(thisSentList[col]);
					// Recording the source row per column lets each tile still name its original
					// sentence after the columns are shuffled.
					sortIndexes[col].Add(ls);
				}
			}

			// Shuffling runs only after all three rows are collected, and each sortIndexes list is
			// passed along with its column.
			if (exerciseNo == 14)
			{
				colParts[0].MultiListShuffle(colParts[1]);
				colParts[0].MultiListShuffle(sortIndexes[0]);
			}
			else
			{
				colParts[0].MultiListShuffle(colParts[1], colParts[2]);
				colParts[0].MultiListShuffle(sortIndexes[0]);
				colParts[1].MultiListShuffle(sortIndexes[1]);
			}
		}
	}

	/// <summary>
	/// Fixes the number of rows in both the drop area and the drag area.
	/// </summary>
	private const int NUM_SENTENCES = 3;
	/// <summary>
	/// Kept as fields because grading and AllAtDestination need the drag-area geometry after
	/// layout.
	/// </summary>
	private Vector2 dragAreaTopLeft;
	private Vector2 dragAreaRowSize;

	private List<A3E14Variant> variants = new List<A3E14Variant>();

	public Area3Exercise14Script(APHAConst.TargetArea aArea, int aExerciseNo, bool aNeglectRight,
							RectTransform aPlayAreaRT, Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint)
		: base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint)
	{
	}

	private A3E14Variant CurrentVariant { get { return (A3E14Variant)currentVariant; } }

	/// <summary>
	/// Variants that fail to parse are logged and skipped, so the returned count can be smaller
	/// than the number of entries, including zero.
	/// </summary>
	public override int FillExercises()
	{
		variants.Clear();
		List<string> variantList = TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker);
		foreach (string v in variantList)
		{
			try
			{
				variants.Add(new A3E14Variant(v, scriptExerciseNo, this));
			}
			catch (Exception ex)
			{
				Debug.LogError(ex.Message);
				continue;
			}
		}
		variants.MultiListShuffle();
		return variants.Count;
	}

	private void FillNeededWordsList()
	{
		//colParts and sortIndexes are the same list in variant and currentVariant
		wordsNeededImagesFor = new List<string>();
		for (int sentIdx = 0; sentIdx < NUM_SENTENCES; sentIdx++)
		{
			for (int colIdx = 0; colIdx < CurrentVariant.numCols; colIdx++)
			{
				AddWordToNeededImages(CurrentVariant.colParts[colIdx][sentIdx]);
			}
		}
		TP.StartCoroutine(RequestImagelistForWords());
	}

	private void AddWordToNeededImages(string aPart)
	{
		string word, image;
		HA_UI_Helpers.DivideIntoWordAndImagepart(aPart, out word, out image);
		if (!string.IsNullOrEmpty(image))
			wordsNeededImagesFor.Add(image);
	}

	/// <summary>
	/// When the queue is empty it is refilled, and only the first task after a refill shows the
	/// start hint.
	/// </summary>
	public override void ShowExercise()
	{
		firstTaskShowHint = false;
		if (variants.Count == 0)
		{
			FillExercises();
			firstTaskShowHint = true;
		}
		currentVariant = variants[0];
		string debug = "build sentence: ";
		for (int i = 0; i < CurrentVariant.numCols; i++)
			debug += CurrentVariant.colParts[i][0] + " ";
		Debug.Log(debug);
		variants.RemoveAt(0);

		FillNeededWordsList();

		// The bands take 0.99 of the height; for 800 units that is 72, 120, 260, 260 and 80,
		// stacked top to bottom.
		Vector2 playAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		float headlineHeight = playAreaSize.y * 0.09f;
		float directionsHeight = playAreaSize.y * 0.15f;
		float dropAreaHeight = playAreaSize.y * 0.325f;
		float dragAreaHeight = playAreaSize.y * 0.325f;
		float finishButtonHeight = playAreaSize.y * 0.1f;
		float widthForLabelsAndTexts = playAreaSize.x - 2 * LEFT_RIGHT_BORDER;

		BUTTON_BORDER = 2f;

		Vector2 headlineOrigin = new Vector2(LEFT_RIGHT_BORDER, 0);
		Vector2 headlineSize = new Vector2(widthForLabelsAndTexts, headlineHeight);
		Vector2 directionsOrigin = new Vector2(LEFT_RIGHT_BORDER, headlineSize.y);
		Vector2 directionsSize = new Vector2(widthForLabelsAndTexts, directionsHeight);
		Vector2 dropAreaOrigin = new Vector2(LEFT_RIGHT_BORDER, headlineSize.y + directionsSize.y);
		Vector2 dropAreaSize = new Vector2(widthForLabelsAndTexts, dropAreaHeight);
		dragAreaTopLeft = new Vector2(LEFT_RIGHT_BORDER, headlineSize.y + directionsSize.y + dropAreaSize.y);
		Vector2 dragAreaSize = new Vector2(widthForLabelsAndTexts, dragAreaHeight);
		Vector2 finishButtonPos = new Vector2(LEFT_RIGHT_BORDER, headlineSize.y + directionsSize.y + dropAreaSize.y + dragAreaSize.y);
		Vector2 finishButtonSize = new Vector2(widthForLabelsAndTexts, finishButtonHeight);

		// For example, 900 units of width with three columns gives 300 per column in both the drop
		// and drag grids.
		float colWidth = widthForLabelsAndTexts / CurrentVariant.numCols;
		//cols and drop: ci = col index, si = sentence (resp. row) index

		foreach (Transform transf in playAreaRT.gameObject.transform)
			GameObject.Destroy(transf.gameObject);

		headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText", TP.GetValueModule("APHATrainingScene", headlineMarker, areaMarker: areaMarker),
			headlineOrigin, headlineSize, fontSize: 25, alignment: neglectRight ? TextAlignmentOptions.Left : TextAlignmentOptions.Right);

		directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText", TP.GetValueModule("APHATrainingScene", directionsMarker, areaMarker: areaMarker),
			directionsOrigin, directionsSize, wordWrap: true, fontSize: 30, alignment: TextAlignmentOptions.Center);

		dropTargetImages.Clear();
		float dropTargetHeight = dropAreaSize.y / NUM_SENTENCES;
		Vector2 dropTargetSize = new Vector2(colWidth, dropTargetHeight);
		for (int si = 0; si < NUM_SENTENCES; si++)
		{
			for (int ci = 0; ci < CurrentVariant.numCols; ci++)
			{
				Vector2 imgOrigin = dropAreaOrigin + new Vector2(ci * colWidth, si * dropTargetHeight);
				// Drop targets are added row by row, so a target's list index is si * (numCols -
				// 1) + ci.
				if (ci < CurrentVariant.numCols - 1)
				{
					string thisName = $"{DROP_TARGET_IMG_NAME}_{ci}_{si}";
					Image bgImg = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, thisName, TP.headAppBgElements, imgOrigin, dropTargetSize, dropTargetImageColor);
					dropTargetImages.Add(bgImg);
				}
				else
				{
					//for right-part-col: do not create an empty drop-image, but text
					GameObject rightImgGo = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "RightPartImage" + si, TP.headAppBgElements,
						imgOrigin, dropTargetSize, Color.white).gameObject;
					HA_UI_Helpers.CreateTMP(rightImgGo, "RightPartText" + si, CurrentVariant.colParts[ci][si], new Vector2(3f, 3f), dropTargetSize - new Vector2(6f, 6f),
						true, true, workAreaFontSize, TextAlignmentOptions.Left);
				}
			}
		}

		dragSourceImages.Clear();
		dragAreaRowSize = new Vector2(dragAreaSize.x, dragAreaSize.y / NUM_SENTENCES);
		Vector2 dragSourceSize = new Vector2(colWidth, dragAreaRowSize.y);
		for (int ri = 0; ri < NUM_SENTENCES; ri++)
		{
			for (int ci = 0; ci < CurrentVariant.numCols - 1; ci++)
			{
				Vector2 imgOrigin = dragAreaTopLeft + new Vector2(ci * colWidth, ri * dragAreaRowSize.y);
				// The tile name carries the column and the source sentence index, for example
				// "<name>_1_2", which DoDropObject and grading read back by splitting on '_'.
				string sortIdx = CurrentVariant.sortIndexes[ci][ri].ToString();
				string thisName = $"{DRAG_IMG_NAME}_{ci}_{sortIdx}";
				Image dragImg = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, thisName, TP.headAppBgElements, imgOrigin, dragSourceSize, Color.white);
				dragSourceImages.Add(dragImg);
				HA_UI_Helpers.CreateTMP(dragImg.gameObject, "SourceText" + sortIdx, CurrentVariant.colParts[ci][ri],
					new Vector2(3f, 3f), dragSourceSize - new Vector2(6f, 6f), true, true, workAreaFontSize,
					ci == 0 ? TextAlignmentOptions.Right : TextAlignmentOptions.Center);
			}
		}

		//finish button for all exercises
		finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton", TP.GetValue("Finished"),
			finishButtonPos, finishButtonSize, fontSize: 50, alignment: TextAlignmentOptions.Center, textColor: Color.white,
			clickAction: OnFinishedButtonClicked);
		finishedButton.BrandSelectable();
		autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject, start: false, startOnFingerlift: true, buttonFontsize: 50);
		EnableFinishedButton(false);

		FirstTaskShowHint();
		taskFinished = false;
	}

	/// <summary>
	/// Only the second '_'-separated field of each name is compared. A null target, or a different
	/// field, gives fastDragReturn true and a rejected drop.
	/// </summary>
	public override bool DoDropObject(RectTransform draggedObject, RectTransform droppedObject, out bool fastDragReturn)
	{
		string[] parts = draggedObject.gameObject.name.Split('_');
		if (droppedObject != null)
		{
			string[] parts2 = droppedObject.gameObject.name.Split('_');
			fastDragReturn = (parts[1] != parts2[1]);
		}
		else
			fastDragReturn = true;

		bool correctDrop = !fastDragReturn;
		return correctDrop;
	}

	private void FirstTaskShowHint()
	{
		if (firstTaskShowHint)
		{
			try
			{
				Vector2 sourcePos = dragSourceImages[0].gameObject.GetCenterScreenCoors();
				// The drop target is picked by using the first tile's source index directly as a
				// list index.
				Vector2 dropPos = dropTargetImages[CurrentVariant.sortIndexes[0][0]].gameObject.GetCenterScreenCoors();
				ShowStartHint(sourcePos, dropPos, false, false);
			}
			catch (System.Exception ex)
			{
				Debug.LogError(ex.Message);
			}
		}
	}

	/// <summary>
	/// Grading assumes the tiles sit in rows of numCols - 1. After sorting by descending y,
	/// position i belongs to visual row i / numCols. With three columns, positions 0 and 1 are row
	/// 0 and positions 2 and 3 are row 1. Each is compared with the index stored in the tile name.
	/// </summary>
	public override void OnFinishedButtonClicked()
	{
		taskFinished = true;
		EnableFinishedButton(false);

		//sort by highest row first
		dragSourceImages.Sort((Image i1, Image i2) => {
			RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
			RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
			return rt2.localPosition.y.CompareTo(rt1.localPosition.y);	//biggest y has highest weight - comes first
		});
		int solved = 0;
		int numCols = CurrentVariant.numCols - 1;	//minus one for right part
		for (int i = 0; i < dragSourceImages.Count; i++)
		{
			// Field 2 of the tile name is the source sentence index written in ShowExercise.
			int row = int.Parse(dragSourceImages[i].gameObject.name.Split('_')[2]);
			if (i / numCols == row)
			{
				dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_GREEN;
				solved++;
			}
			else
			{
				dragSourceImages[i].gameObject.GetComponent<Image>().color = GlobalConst.HACOLOR_RED;
			}
		}

		// Drop targets are destroyed before the solution texts are placed; the tiles stay and keep
		// their green or red colour.
		foreach (Image img in dropTargetImages)
			GameObject.Destroy(img.gameObject);
		dropTargetImages.Clear();

		for (int i = 0; i < NUM_SENTENCES; i++)
		{
			// Solutions are drawn in the drag-area rows, so row i lines up with the fixed right
			// part of sentence row i.
			Vector2 correctPos = dragAreaTopLeft + new Vector2(0f, (i * dragAreaRowSize.y));
			string correctRightPart = CurrentVariant.colParts[CurrentVariant.numCols - 1][i];
			string correctSentence = null;
			// The first solution that contains the row's right part is shown; if none matches,
			// that row gets no solution text.
			foreach (string s in CurrentVariant.solutions)
			{
				if (s.IndexOf(correctRightPart) > -1)
				{
					correctSentence = s;
					break;
				}
			}
			if (correctSentence != null)
			{
				TMP_Text solutionText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "SolutionText", TextMarker.EraseImageTags(correctSentence),
					correctPos, dragAreaRowSize, fontSize: workAreaFontSize, alignment: TextAlignmentOptions.Left);
				solutionText.color = GlobalConst.HACOLOR_GREEN;
			}
		}

		Vector2 screenCoors = finishedButton.gameObject.GetCenterScreenCoors();
		// The score is a percentage of correctly placed tiles; 4 of 6 gives 66.67.
		OnAnswerClicked((solved * 100) / (1f * dragSourceImages.Count), screenCoors);
	}

	public override bool AllAtDestination()
	{
		bool res = true;
		foreach (Image img in dragSourceImages)
		{
			// Anchored y grows negative downward, so its negation is the distance from the top. A
			// tile whose distance is still past the drag area's top, less a 1-unit tolerance,
			// counts as not yet moved.
			if (-img.gameObject.GetComponent<RectTransform>().anchoredPosition.y > dragAreaTopLeft.y - 1)
			{
				res = false;
				break;
			}
		}
		return res;
	}
}
