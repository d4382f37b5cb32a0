/*
 * Builds and grades a matching exercise in which text tiles from a lower source area are placed
 * against a grid of text slots in the upper area. FillExercises reads variant data through TP for
 * the exercise number and fills a shuffled queue of A1E11Variant. ShowExercise takes the first
 * variant off that queue, refilling the queue when it is empty, and lays the screen out in fixed
 * fractions of the play area height. Each source tile is named DRAG_IMG_NAME plus its original
 * index, and OnFinishedButtonClicked parses that name back after sorting the tiles by screen
 * position to grade the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HAExtensionMethods;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static APHAConst;
using static GlobalConst;

public class Area1Exercise11Script:CommonAreaExerciseScript
{
	#region area-specific variables

	// private
	private List<Image> answerImages = new List<Image>();
	/// <summary>
	/// Top-left corners of the three columns: the first list at the top of the target area, the
	/// second at the top of the source area below the divider.
	/// </summary>
	private List<Vector2> row3colTopLeft = new List<Vector2>();
	private List<Vector2> row5colTopLeft = new List<Vector2>();
	/// <summary>
	/// Queue of prepared variants; ShowExercise consumes it from the front and refills it when it
	/// runs out.
	/// </summary>
	private List<A1E11Variant> variants = new List<A1E11Variant>();

	#endregion

	// ctor
	public Area1Exercise11Script(TargetArea aArea, int aExerciseNo, bool aNeglectRight, RectTransform aPlayAreaRT,
		Action<float, Vector2> aOnAnswerClicked, Action<Vector2, Vector2, bool, bool> aShowStartHint) :
		base(aArea, aExerciseNo, aNeglectRight, aPlayAreaRT, aOnAnswerClicked, aShowStartHint) {}

	/// <summary>
	/// Gives typed access to the base field that ShowExercise sets to the variant being shown.
	/// </summary>
	private A1E11Variant CurrentVariant => (A1E11Variant)currentVariant;

	/// <summary>
	/// Rebuilds the variant queue and returns how many variants it holds; a variant that throws
	/// while being built is logged and skipped rather than stopping the fill.
	/// </summary>
	public override int FillExercises()
	{
		variants.Clear();
		List<string> valueLines;

		switch (scriptExerciseNo)
		{
			case 11:
			case 12:
			case 13:
				// element mix for ex 11, 12 and 13
				// abcdefghijklmnopqrstuvwxyz

				for (char letter = 'a'; letter <= 'z'; letter++)
				{
					try
					{
						// Tries markers Exercise11a to Exercise11z (likewise for 12 and 13); each
						// marker that exists becomes exactly one variant, which needs at least 9
						// two-part lines.
						exerciseMarker = "Exercise" + scriptExerciseNo + letter;
						if (TP.MarkerExistsModule(exerciseMarker, "APHATrainingScene", areaMarker))
						{
							valueLines = TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker);
							variants.Add(new A1E11Variant(valueLines, exerciseMarker, scriptExerciseNo, this));
						}
					}
					catch (Exception e)
					{
						Debug.LogError(e.Message);
					}
				}

				break;
			case 18:
				// random element mix for ex 18
				exerciseMarker = "Exercise" + scriptExerciseNo;
				// Copied into a new list because malformed lines are removed and packs are cut
				// from it below.
				valueLines = new List<string>(TP.GetValuesModule("APHATrainingScene", exerciseMarker, areaMarker));

				// each line: "voda;saft;drink" --> 3 parts
				// check for malformed lines
				for (int i = 0; i < valueLines.Count;)
				{
					// The index advances only when a line is kept, because RemoveAt shifts the
					// next line into the same slot.
					if (valueLines[i].Split(';').Length == 3)
						i++;
					else
					{
						Debug.Log(SaveWarning("Abbreviations line without 3 parts: " + valueLines[i]));
						valueLines.RemoveAt(i);
					}
				}

				if (valueLines.Count < 6)
				{
					Debug.LogError(SaveError("Too less lines"));
					break;
				}

				// generate packs of 6 lines each
				valueLines.MultiListShuffle();
				// Cuts the shuffled lines into packs of 6, one variant per pack; a remainder under
				// 6 is dropped, so 20 valid lines give 3 variants and leave 2 lines unused.
				while (valueLines.Count >= 6)
				{
					try
					{
						List<string> variantLines = new List<string>();
						for (int i = 0; i < 6; i++)
						{
							variantLines.Add(valueLines[i]);
						}

						variants.Add(new A1E11Variant(variantLines, exerciseMarker, scriptExerciseNo, this));
					}
					catch (Exception e)
					{
						Debug.LogError(e.Message);
					}

					valueLines.RemoveRange(0, 6);
				}

				break;
			default:
				Debug.LogError(SaveError("Unknown exercise number: " + scriptExerciseNo));
				break;
		}

		variants.MultiListShuffle();

		return variants.Count;
	}

	private void FillNeededWordsList()
	{
		// The words collected here must be complete before the coroutine starts, since it requests
		// images for this list.
		wordsNeededImagesFor = new List<string>();
		// Ex. 11/12: word from dropTargets AND from dragSources needed
		// Ex. 13/18: word from dragSources needed only
		if (scriptExerciseNo < 13)
		{
			foreach (string s in CurrentVariant.dropTargets)
			{
				wordsNeededImagesFor.Add(s);
			}
		}

		foreach (string s in CurrentVariant.dragSources)
		{
			wordsNeededImagesFor.Add(s);
		}

		TP.StartCoroutine(RequestImagelistForWords());
	}

	public override void ShowExercise()
	{
		// Vertical layout as fractions of the play area height: headline 0.09, directions 0.103,
		// targets 0.44, divider 0.017, sources 0.24 and footer 0.1, so 0.99 of the height for
		// exercises 11 to 13.
		Vector2 pAreaSize = playAreaRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
		float dropTargetImageMargin = 3;
		float headLineHeight = pAreaSize.y * 0.09f;
		float directionsHeight = pAreaSize.y * 0.103f;
		float imageContainerHeight = pAreaSize.y * 0.44f;
		float dividerHeight = pAreaSize.y * 0.017f;
		float dragSourceContainerHeight = pAreaSize.y * 0.24f;
		float footerHeight = pAreaSize.y * 0.1f;
		float ctrlCenterWidth = pAreaSize.x - 2 * LEFT_RIGHT_BORDER;
		// Despite its name this is the column width, a third of the width between the borders.
		float rowheight = ctrlCenterWidth / 3;
		// for Exercise 18: 6 targets in 2 rows, 12 sources in 4 rows
		int dropTargetRows = 3;
		int dragSourceRows = 3;
		if (scriptExerciseNo == 18)
		{
			imageContainerHeight = pAreaSize.y * 0.33f;
			dragSourceContainerHeight = pAreaSize.y * 0.37f;
			dropTargetRows = 2;
			dragSourceRows = 4;
		}

		// Tile height comes from the source area row height, so the same size is used for source
		// tiles and for both images in each target cell.
		Vector2 pictureSize = new Vector2(rowheight - 2 * dropTargetImageMargin, dragSourceContainerHeight / dragSourceRows - 2 * dropTargetImageMargin);

		Vector2 headlineTopLeft = new Vector2(LEFT_RIGHT_BORDER, 0);
		Vector2 headlineSize = new Vector2(pAreaSize.x - 2 * LEFT_RIGHT_BORDER, headLineHeight);
		Vector2 directionsTopLeft = new Vector2(LEFT_RIGHT_BORDER, headLineHeight);
		Vector2 directionsSize = new Vector2(pAreaSize.x - 2 * LEFT_RIGHT_BORDER, directionsHeight);
		dropTargetImageColor = new Color32(255, 255, 255, 127);

		row3colTopLeft = new List<Vector2>();
		row5colTopLeft = new List<Vector2>();
		float x = LEFT_RIGHT_BORDER;
		for (int col = 0; col < 3; col++)
		{
			row3colTopLeft.Add(new Vector2(x, headLineHeight + directionsHeight));
			row5colTopLeft.Add(new Vector2(x, headLineHeight + directionsHeight + imageContainerHeight + dividerHeight));
			x += rowheight;
		}

		foreach (Transform child in playAreaRT.gameObject.transform)
		{
			// Clears the previous task's objects before the new layout is built into the same play
			// area.
			UnityEngine.Object.Destroy(child.gameObject);
		}

		headlineText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "HeadlineText",
			TP.GetValueModule("APHATrainingScene", headlineMarker, -1, areaMarker),
			headlineTopLeft, headlineSize, false, false, 25,
			(neglectRight) ?
			TextAlignmentOptions.Left :
			TextAlignmentOptions.Right);

		directionsText = HA_UI_Helpers.CreateTMP(playAreaRT.gameObject, "DirectionsText",
			TP.GetValueModule("APHATrainingScene", directionsMarker, -1, areaMarker),
			directionsTopLeft, directionsSize, true, false, 30,
			TextAlignmentOptions.Center);

		firstTaskShowHint = false;
		// The start hint only shows for the first task after the queue has been (re)filled.
		if (variants.Count == 0)
		{
			// initial or re-start
			FillExercises();
			firstTaskShowHint = true;
		}

		currentVariant = variants[0];

		Debug.Log(
			$"dropTargets: {CurrentVariant.dropTargets[0]}, {CurrentVariant.dropTargets[1]}    dragSources: {CurrentVariant.dragSources[0]}, {CurrentVariant.dragSources[1]}    index: {CurrentVariant.sortIdx[0]}, {CurrentVariant.sortIdx[1]}");
		// Removing the shown variant means the next call takes the following one, and the queue
		// empties after the last.
		variants.RemoveAt(0); // remove current variant

		FillNeededWordsList();

		dropTargetImages.Clear();
		answerImages.Clear();
		dragSourceImages.Clear();
		float dropTargetContainerRowHeight = imageContainerHeight / dropTargetRows;
		// One cell per target: 9 cells in 3 rows for exercises 11 to 13, 6 cells in 2 rows for
		// exercise 18.
		for (int i = 0; i < (dropTargetRows * 3); i++)
		{
			int col = i % 3;
			int row = i / 3;
			Vector2 pictureImageSize = pictureSize;

			// answer image
			Image answerImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "AnswerImage" + i,
				TP.headAppBgElements,
				new Vector2(row3colTopLeft[col].x + dropTargetImageMargin,
					row3colTopLeft[col].y + dropTargetImageMargin + row * dropTargetContainerRowHeight),
				pictureImageSize,
				Color.white);
			answerImages.Add(answerImage);

			// drop target image
			Image dropTargetImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject, DROP_TARGET_IMG_NAME + i,
				TP.headAppBgElements,
				new Vector2(row3colTopLeft[col].x + dropTargetImageMargin,
					row3colTopLeft[col].y - dropTargetImageMargin + row * dropTargetContainerRowHeight + pictureImageSize.y),
				pictureImageSize, dropTargetImageColor);
			dropTargetImages.Add(dropTargetImage);

			// innerMargin relative to both images
			pictureImageSize -= new Vector2(6, 6);
			// The text is a child of the answer image, inset 3 units on each side by shrinking the
			// size by 6.
			HA_UI_Helpers.CreateTMP(answerImage.gameObject, "AnswerText" + i, CurrentVariant.dropTargets[i],
				new Vector2(3, 3), pictureImageSize,
				true, true, workAreaFontSize, TextAlignmentOptions.Center);
		}

		// divider
		HA_UI_Helpers.CreateImage(playAreaRT.gameObject, "DividerImage", null,
			new Vector2(LEFT_RIGHT_BORDER, headLineHeight + directionsHeight + imageContainerHeight),
			new Vector2(ctrlCenterWidth, dividerHeight),
			ColorCalc.SetSaturation(HABranding.mainColor, 0.2f));

		// drag source
		float dragSourceRowHeight = dragSourceContainerHeight / dragSourceRows;
		for (int i = 0; i < dragSourceRows * 3; i++)
		{
			int col = i % 3;
			int row = i / 3;
			Vector2 pictureImageSize = pictureSize;

			// The name carries the tile's original index from sortIdx, which is what grading
			// compares against its final position.
			Image textImage = HA_UI_Helpers.CreateImage(playAreaRT.gameObject,
				DRAG_IMG_NAME + CurrentVariant.sortIdx[i],
				TP.headAppBgElements,
				new Vector2(row5colTopLeft[col].x + dropTargetImageMargin,
					row5colTopLeft[col].y + dropTargetImageMargin + row * dragSourceRowHeight),
				pictureImageSize,
				Color.white);
			dragSourceImages.Add(textImage);

			// innerMargin relative to both images
			pictureImageSize -= new Vector2(6, 6);
			// Text
			HA_UI_Helpers.CreateTMP(textImage.gameObject, "QuestionText" + CurrentVariant.sortIdx[i],
				CurrentVariant.dragSources[i],
				new Vector2(3, 3), pictureImageSize,
				true, true, workAreaFontSize, TextAlignmentOptions.Center);
		}

		// controls bottom ---------
		Vector2 bottomButtonSize = new Vector2(ctrlCenterWidth, footerHeight);
		finishedButton = HA_UI_Helpers.CreateHeadAppButton(playAreaRT.gameObject, "FinishedButton",
			TP.GetValue("Finished"),
			new Vector2(LEFT_RIGHT_BORDER,
				headLineHeight + directionsHeight + imageContainerHeight + dividerHeight + dragSourceContainerHeight),
			bottomButtonSize, false, false, 50, TextAlignmentOptions.Center,
			Color.white, true, null, OnFinishedButtonClicked);
		HABranding.BrandSelectable(finishedButton);
		autoContinue = HA_UI_Helpers.AddAutoContinueToButton(finishedButton.gameObject);
		EnableFinishedButton(false);

		// show hint
		FirstTaskShowHint();

		taskFinished = false;
	}

	private void FirstTaskShowHint()
	{
		// show hint
		if (firstTaskShowHint)
		{
			try
			{
				int firstDragIndex = 0;
				// Skips exercise 18's extra tiles, whose indexes 6 to 11 have no target, so the
				// hint runs from a real tile to the target of the same index.
				while (CurrentVariant.sortIdx[firstDragIndex] >= dropTargetImages.Count)
				{
					firstDragIndex++;
				}

				Vector2 sourceCenter =
					HA_UI_Helpers.GetCenterScreenCoors(dragSourceImages[firstDragIndex].gameObject);
				Vector2 targetCenter =
					HA_UI_Helpers.GetCenterScreenCoors(dropTargetImages[CurrentVariant.sortIdx[firstDragIndex]]
						.gameObject);

				ShowStartHint(sourceCenter, targetCenter, false, false);
			}
			catch (Exception e)
			{
				Debug.LogError(e.Message);
			}
		}
	}

	public override void OnFinishedButtonClicked()
	{
		taskFinished = true;

		EnableFinishedButton(false);

		// Orders tiles top to bottom and then left to right, since a larger local y is higher on
		// screen; rounding keeps small position jitter from splitting a row.
		dragSourceImages.Sort(delegate(Image i1, Image i2)
		{
			RectTransform rt1 = i1.gameObject.GetComponent<RectTransform>();
			RectTransform rt2 = i2.gameObject.GetComponent<RectTransform>();
			int x1 = Mathf.RoundToInt(rt1.localPosition.x);
			int x2 = Mathf.RoundToInt(rt2.localPosition.x);
			int y1 = Mathf.RoundToInt(rt1.localPosition.y);
			int y2 = Mathf.RoundToInt(rt2.localPosition.y);
			return (y1 == y2) ? x1 - x2 : y2 - y1;
		});

		int correctCounter = 0;
		// Only the first answerImages.Count sorted tiles are graded, so tiles left in the source
		// area below them are never counted.
		for (int i = 0; i < answerImages.Count; i++)
		{
			int dragNumber =
				int.Parse(dragSourceImages[i].gameObject.name.Remove(0, DRAG_IMG_NAME.Length));
			if (i == dragNumber)
			{
				dragSourceImages[i].gameObject.GetComponent<Image>().color = HACOLOR_GREEN;
				correctCounter++;
			}
			else
			{
				dragSourceImages[i].gameObject.GetComponent<Image>().color = HACOLOR_RED;
			}
		}

		Vector2 footerCenter = HA_UI_Helpers.GetCenterScreenCoors(finishedButton.gameObject);
		// Score is the percentage correct as a float, e.g. 4 of 6 gives 66.67; the 1.0f forces
		// float division.
		OnAnswerClicked(correctCounter * 100 / (1.0f * answerImages.Count), footerCenter);
	}

	public override bool AllAtDestination()
	{
		// Counts tiles whose anchored y lies above the top of the source area, which is stored as
		// a positive offset downward and therefore negated here.
		int atDestination = dragSourceImages.Where(image =>
			image.gameObject.GetComponent<RectTransform>().anchoredPosition.y > -row5colTopLeft[0].y).Count();

		return (atDestination == answerImages.Count);
	}

	/// <summary>
	/// One task's data: target texts in slot order, source texts in display order, and for each
	/// source the index of the target it belongs to.
	/// </summary>
	private class A1E11Variant:CommonVariant
	{
		public List<string> dragSources = new List<string>();
		public List<string> dropTargets = new List<string>();
		public List<int> sortIdx = new List<int>();

		public A1E11Variant(List<string> variant, string marker, int exerciseNo,
			Area1Exercise11Script aParent):base(variant, aParent)
		{
			if (exerciseNo == 18)
			{
				// ex 18
				// each line: dropTarget;dragSource;additional dragSource
				if (variant.Count < 6)
				{
					throw new IndexOutOfRangeException(parent.SaveError("6 variants needed"));
				}

				// Sources 0 to 5 come from the second column and match targets 0 to 5; the
				// third-column sources get indexes 6 to 11, which match no target.
				for (int i = 0; i < 6; i++)
				{
					string[] temp = variant[i].Split(';');
					dropTargets.Add(temp[0].Trim());
					dragSources.Add(temp[1].Trim());
					sortIdx.Add(i);
				}

				// ex 18
				for (int i = 0; i < 6; i++)
				{
					string[] temp = variant[i].Split(';');
					dragSources.Add(temp[2].Trim());
					sortIdx.Add(6 + i);
				}

				// shuffle both lists together
				dragSources.MultiListShuffle(sortIdx);

				return;
			}

			// ex 11, 12, 13
			if (variant.Count < 9)
			{
				throw new IndexOutOfRangeException(parent.SaveError("9 variants needed"));
			}

			// Shuffles the passed list itself so each variant uses a random 9 of its lines, and
			// any extra lines are ignored.
			variant.MultiListShuffle();

			for (int i = 0; i < 9; i++)
			{
				string[] temp = variant[i].Split(';');
				if (temp.Length != 2)
				{
					throw new IndexOutOfRangeException(parent.SaveError("2 parts needed at task: " + variant[i]));
				}
				// immediately sort these into the lists
				dragSources.Add(temp[0].Trim());
				dropTargets.Add(temp[1].Trim());
				sortIdx.Add(i);
			}

			// shuffle multiple lists of equal length in parallel
			dragSources.MultiListShuffle(dropTargets);
			// The first shuffle keeps each source beside its target; sortIdx is still 0 to 8 then,
			// so after this second shuffle sortIdx[k] gives the slot in dropTargets that holds
			// source k's partner.
			dragSources.MultiListShuffle(sortIdx);
		}
	}
}
