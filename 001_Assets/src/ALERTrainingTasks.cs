/*
 * Builds randomized lists of card stimuli for a graded training task with 18 difficulty levels,
 * numbered 0 to 17. BuildStimList looks up the level's ALD row for card and image counts and fills
 * each stimulus's cards with random sprite indices. It then applies level-specific rules so that
 * relevant and irrelevant stimuli differ in one defined property, such as matching sprites, equal
 * image counts or a total above a threshold. GetDifferent and SameIntsFound supply sets of
 * distinct sprite indices by redrawing until no value repeats. All randomness comes from
 * UnityEngine.Random.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public static class ALERTrainingTasks {

	/// <summary>
	/// One row of the level table: whether irrelevant stimuli exist and, for relevant and for
	/// irrelevant stimuli, the number of cards and the inclusive minimum and maximum images per
	/// card. The -1 values in level 0 are never read, because that level has no irrelevant stimuli.
	/// </summary>
	public struct ALD
	{
		public bool hasIrrelStim;
		public int relNumCards, irrelNumCards, relNumImgOnCardMin, irrelNumImgOnCardMin, relNumImgOnCardMax, irrelNumImgOnCardMax;
		public ALD(bool hasIrrelStim,
			int relNumCards, int irrelNumCards,
			int relNumImgOnCardMin, int irrelNumImgOnCardMin,
			int relNumImgOnCardMax, int irrelNumImgOnCardMax)
		{this.hasIrrelStim = hasIrrelStim;
			this.relNumCards = relNumCards;
			this.irrelNumCards = irrelNumCards;
			this.relNumImgOnCardMin = relNumImgOnCardMin;
			this.irrelNumImgOnCardMin = irrelNumImgOnCardMin;
			this.relNumImgOnCardMax = relNumImgOnCardMax;
			this.irrelNumImgOnCardMax = irrelNumImgOnCardMax;
		}
	}

	/// <summary>
	/// Compares every element with each later one, so the cost grows with the square of the length;
	/// a null or empty array counts as having no duplicates.
	/// </summary>
	private static bool SameIntsFound(int[] arr)
	{	
		if(arr == null || arr.Length == 0) return false;
		for(int i = 0; i < arr.Length-1; i++)
		{
			for(int j = i+1; j < arr.Length; j++)
			{
				if(arr[i] == arr[j]) return true;
			}
		}
		return false;
	}

	private static bool SameIntsFound(List<int> list)
	{	
		if(list == null) return false;
		return SameIntsFound(list.ToArray());
	}

	/// <summary>
	/// Rejection sampling: draws count values in the inclusive range minValue..maxValue (Range's
	/// int upper bound is exclusive, hence the +1) and redraws the whole list until all values
	/// differ. count must not exceed maxValue-minValue+1, or no draw can succeed and the loop never
	/// ends.
	/// </summary>
	private static List<int> GetDifferent(int count, int minValue, int maxValue)
	{
		List<int> ints;
		do
		{
			ints = new List<int>();
			for(int i = 0; i < count; i++)
			{
				ints.Add(UnityEngine.Random.Range(minValue,maxValue+1));
			}
		}
		while(SameIntsFound(ints));
		return ints;
	}
	
	/// <summary>
	/// Indexed directly by level, so valid levels are 0 to 17. The constructor takes hasIrrelStim,
	/// then the relevant and irrelevant card counts, the minimum images and the maximum images. For
	/// example, level 2 gives one relevant card with one image and one irrelevant card with two.
	/// </summary>
	static ALD[] levelDescriptions = {
		new ALD(false, 1, -1, 
			1, -1, 
			1, -1),
		new ALD(true, 1, 1, 
			1, 1, 
			1, 1),
		new ALD(true, 1, 1, 
			1, 2, 
			1, 2),
		new ALD(true, 1, 2, 
			1, 1, 
			1, 1),
		new ALD(true, 2, 2, 
			1, 1, 
			1, 1),
		new ALD(true, 2, 2, 
			1, 1, 
			2, 2),
		new ALD(true, 2, 2, 
			1, 1, 
			3, 3),
		new ALD(true, 2, 2, 
			1, 1, 
			3, 3),
		new ALD(true, 2, 2, 
			1, 1, 
			4, 4),
		new ALD(true, 2, 2, 
			1, 1, 
			5, 5),
		new ALD(true, 3, 3, 
			1, 1, 
			1, 1),
		new ALD(true, 3, 3, 
			1, 1, 
			1, 1),
		new ALD(true, 3, 3, 
			1, 1, 
			3, 3),
		new ALD(true, 3, 3, 
			1, 1, 
			4, 4),
		new ALD(true, 3, 3, 
			1, 1, 
			3, 3),
		new ALD(true, 3, 3, 
			1, 1, 
			4, 4),
		new ALD(true, 3, 3, 
			1, 1, 
			5, 5),
		new ALD(true, 4, 4, 
			1, 1, 
			5, 5)
	};

	/// <summary>
	/// Returns numStim stimuli, relevant ones first and the last numIrrelStim ones irrelevant; if
	/// numIrrelStim is at least numStim, every stimulus is irrelevant. The level rules read
	/// spritesOnCard[c][0] as card c's sprite index and its Count as that card's number of images,
	/// and they index cards according to the level table's card counts.
	/// </summary>
	public static List<ALER_Stim> BuildStimList(int level, int numStim, int numIrrelStim)
	{
		List<ALER_Stim> stims = new List<ALER_Stim>();

		// A level outside 0 to 17 throws here from the array index.
		var ald = levelDescriptions[level];
		// Level 0 carries no irrelevant data, so all of its stimuli become relevant.
		if(ald.hasIrrelStim == false)
			numIrrelStim = 0;

		for(int i = 0; i < numStim; i++)
		{
			ALER_Stim stim = new ALER_Stim();
			stims.Add(stim);

			if(i < numStim-numIrrelStim)
			{
				//relStim
				stim.isIrrelevant = false;
				stim.NumCards = ald.relNumCards;

				//Sets minIdx and maxIdx for sprites according to level
				int minIdx = 0;
				// Range's int upper bound is exclusive, so the maxIdx+1 below makes maxIdx itself
				// reachable. At level 1, relevant sprites are limited to indices up to
				// MAX_SPRITEIDX_RED, while irrelevant ones start at FIRST_SPRITEIDX_NONRED.
				int maxIdx = ALERConst.NUM_RES_SPRITES-1;

				if(level == 1)
					maxIdx = ALERConst.MAX_SPRITEIDX_RED;

				for(int j = 0; j < ald.relNumCards; j++)
				{
					stim.FillSpritesOnCardWithSame(j, UnityEngine.Random.Range(minIdx,maxIdx+1), 
						UnityEngine.Random.Range(ald.relNumImgOnCardMin, ald.relNumImgOnCardMax+1));
				}

				switch(level)
				{			
				case 4:
					// Assigns the same List object to both cards, so the two cards show identical
					// sprites and counts, and any later change to one also changes the other.
					stim.spritesOnCard[0] = stim.spritesOnCard[1];
					break;
				case 5:
				case 6:
					// Levels 5 and 6 give relevant cards equal image counts. If card 0 has one
					// image, card 1 is trimmed to one; otherwise the shorter card is padded with
					// copies of its own sprite. For example, counts 3 and 2 become 3 and 3.
					if(stim.spritesOnCard[0].Count != stim.spritesOnCard[1].Count)
					{
						if(stim.spritesOnCard[0].Count == 1)
						{
							while(stim.spritesOnCard[1].Count > 1)
								stim.spritesOnCard[1].RemoveAt(0);
							// Moves on to the next stimulus; nothing else follows in this
							// iteration, so this acts like the break.
							continue;
						}
						while(stim.spritesOnCard[1].Count < stim.spritesOnCard[0].Count)
						{
							stim.spritesOnCard[1].Add(stim.spritesOnCard[1][0]);
						}
						while(stim.spritesOnCard[0].Count < stim.spritesOnCard[1].Count)
						{
							stim.spritesOnCard[0].Add(stim.spritesOnCard[0][0]);
						}
					}
					break;
				case 7:
				case 8:
				case 9:
					// Adds copies of a random card's sprite until the two cards together hold more
					// than total images, skipping any card already at the level's maximum. For
					// example, at level 7 with counts 1 and 2 the sum of 3 is not above 3, so one
					// image is added, giving 4. Irrelevant stimuli at these levels are trimmed to
					// at most 3, 5 or 7.
					int total = 3;
					if(level == 8)
						total = 5;
					else if(level == 9)
						total = 7;

					while(stim.spritesOnCard[0].Count + stim.spritesOnCard[1].Count <= total)
					{
						int cardIdx = UnityEngine.Random.Range(0,2);
						if(stim.spritesOnCard[cardIdx].Count == ald.relNumImgOnCardMax)
							continue;
						stim.spritesOnCard[cardIdx].Add(stim.spritesOnCard[cardIdx][0]);
					}
					break;
				case 10:
					// Re-rolls the sprite of a random one of the three cards until at least two
					// cards differ. Irrelevant stimuli at level 10 instead get all three cards set
					// to card 2's sprite.
					bool done = false;
					while(!done)
					{
						//change one card, done once the cards are not all the same
						stim.spritesOnCard[UnityEngine.Random.Range(0,3)][0] = UnityEngine.Random.Range(minIdx,maxIdx+1);
						done = (stim.spritesOnCard[0][0] != stim.spritesOnCard[1][0] ||
							stim.spritesOnCard[0][0] != stim.spritesOnCard[2][0] ||
							stim.spritesOnCard[1][0] != stim.spritesOnCard[2][0]);
					}
					break;	
				case 11:
					// Re-rolls card 1 until it differs from card 0, then card 2 until it differs
					// from both. The outer loop repeats while any re-roll happened, so it ends
					// with three distinct sprites.
					bool notDone;
					do
					{
						notDone = false;
						while(stim.spritesOnCard[0][0] == stim.spritesOnCard[1][0])
						{
							notDone = true;
							stim.spritesOnCard[1][0] = UnityEngine.Random.Range(minIdx,maxIdx+1);
						}
						while(stim.spritesOnCard[0][0] == stim.spritesOnCard[2][0] || 
							stim.spritesOnCard[1][0] == stim.spritesOnCard[2][0])
						{
							notDone = true;
							stim.spritesOnCard[2][0] = UnityEngine.Random.Range(minIdx,maxIdx+1);
						}
					}
					while(notDone);
					break;	
				case 12:
				case 13:

					// Reuses the total variable from the levels 7 to 9 section, since all switch
					// sections share one scope. The three cards grow until they hold at least 6
					// images (level 12) or 8 (level 13); irrelevant stimuli are trimmed below
					// those totals.
					total = 6;
					if(level == 13)
						total = 8;

					while(stim.spritesOnCard[0].Count +
						stim.spritesOnCard[1].Count + 
						stim.spritesOnCard[2].Count < total)
					{
						int cardIdx = UnityEngine.Random.Range(0,3);
						if(stim.spritesOnCard[cardIdx].Count == ald.relNumImgOnCardMax)
							continue;
						stim.spritesOnCard[cardIdx].Add(stim.spritesOnCard[cardIdx][0]);
					}
					break;
				case 14:
					// Three distinct sprite indices feed one of three random layouts: all cards
					// share one sprite with one image each; two cards share a sprite with one and
					// two images; or one card holds three images. ShuffleCards then mixes the card
					// order.
					List<int> tmpSpriteIdx = GetDifferent(stim.NumCards, 0, ALERConst.NUM_RES_SPRITES-1);

					int i4 = UnityEngine.Random.Range(0, 3);
					switch(i4)
					{
					case 0: //all the same
						for(int j = 0; j < stim.NumCards; j++)
						{
							stim.FillSpritesOnCardWithSame(j, tmpSpriteIdx[0], 1);
						}
						break;
					case 1: //first two share a sprite
						stim.FillSpritesOnCardWithSame(0, tmpSpriteIdx[0], 1);
						stim.FillSpritesOnCardWithSame(1, tmpSpriteIdx[0], 2);
						stim.FillSpritesOnCardWithSame(2, tmpSpriteIdx[2], UnityEngine.Random.Range(1, ald.relNumImgOnCardMax+1));
						stim.ShuffleCards();
						break;
					case 2:
						stim.FillSpritesOnCardWithSame(0, tmpSpriteIdx[0], 3);
						stim.FillSpritesOnCardWithSame(1, tmpSpriteIdx[1], UnityEngine.Random.Range(1, ald.relNumImgOnCardMax+1));
						stim.FillSpritesOnCardWithSame(2, tmpSpriteIdx[2], UnityEngine.Random.Range(1, ald.relNumImgOnCardMax+1));
						stim.ShuffleCards();
						break;
					}
					break;	
				case 15:
				case 16:
				case 17:
					int maxAllowed = 5;
					if(level == 16)
						maxAllowed = 7;
					else if (level == 17)
						maxAllowed = 9;

					// Redraws all cards until some sprite index, summed over the cards that show
					// it, reaches maxAllowed. For example, at level 15, two cards of sprite 2 with
					// 3 and 2 images plus one card of sprite 5 with 1 image give sprite 2 a total
					// of 5, which is accepted.
					int maxTotalFound;
					do
					{
						for(int cardIdx = 0; cardIdx < stim.NumCards; cardIdx++)
						{
							stim.FillSpritesOnCardWithSame(cardIdx, UnityEngine.Random.Range(0,ALERConst.NUM_RES_SPRITES-1), 
								UnityEngine.Random.Range(ald.relNumImgOnCardMin, ald.relNumImgOnCardMax+1));
						}

						maxTotalFound = 0;
						int numSpritesFound;
						for(int i3 = 0; i3 < ALERConst.NUM_RES_SPRITES; i3++)
						{
							numSpritesFound = 0;
							for(int cardIdx = 0; cardIdx < stim.NumCards; cardIdx++)
							{
								if(stim.spritesOnCard[cardIdx][0] == i3)
								{
									numSpritesFound += stim.spritesOnCard[cardIdx].Count;
									if(numSpritesFound >= maxAllowed)
										break;
								}
							}
							if(numSpritesFound >= maxAllowed)
							{
								maxTotalFound = numSpritesFound;
								break;
							}
						}
					}while(maxTotalFound < maxAllowed);
					break;
				}
			}
			else
			{
				//irrelStim
				stim.isIrrelevant = true;
				stim.NumCards = ald.irrelNumCards;

				//Sets minIdx and maxIdx for sprites according to level
				int minIdx = 0;
				int maxIdx = ALERConst.NUM_RES_SPRITES-1;

				if(level == 1)
					minIdx = ALERConst.FIRST_SPRITEIDX_NONRED;

				for(int j = 0; j < ald.irrelNumCards; j++)
				{
					stim.FillSpritesOnCardWithSame(j, UnityEngine.Random.Range(minIdx,maxIdx+1), 
						UnityEngine.Random.Range(ald.irrelNumImgOnCardMin, ald.irrelNumImgOnCardMax+1));
				}

				switch(level)
				{
				case 4:
					// Re-rolls card 1 with a single image until its sprite differs from card 0's,
					// the opposite of the relevant rule.
					while(stim.spritesOnCard[0][0] == stim.spritesOnCard[1][0])
					{
						stim.FillSpritesOnCardWithSame(1, UnityEngine.Random.Range(minIdx,maxIdx+1), 1);
					}
					break;
				case 5:
				case 6:
					// Levels 5 and 6 want unequal counts here. Cards that already differ are kept
					// through continue. Equal counts are broken by adding an image to card 1 when
					// both cards have one, or by removing one from card 1 otherwise.
					if(stim.spritesOnCard[0].Count != stim.spritesOnCard[1].Count)
						continue;
					if(stim.spritesOnCard[0].Count == 1)
					{
						stim.spritesOnCard[1].Add(stim.spritesOnCard[1][0]);
					}
					else
					{
						stim.spritesOnCard[1].RemoveAt(0);
					}
					break;
				case 7:
				case 8:
				case 9:
					int numAdded;
					if(level == 8)
						numAdded = 6;
					else if (level == 9)
						numAdded = 8;
					else
						numAdded = 4;

					// Removes images from a random card that holds more than one, until the two
					// cards total fewer than numAdded, that is at most 3, 5 or 7. Each card keeps
					// at least one image, and the floor of 2 is below every target, so the loop
					// ends.
					while(stim.spritesOnCard[0].Count + stim.spritesOnCard[1].Count >= numAdded)
					{
						int cardIdx = UnityEngine.Random.Range(0,2);
						if(stim.spritesOnCard[cardIdx].Count == 1)
							continue;
						stim.spritesOnCard[cardIdx].RemoveAt(0);
					}
					break;
				case 10:
					stim.spritesOnCard[0][0] = stim.spritesOnCard[2][0];
					stim.spritesOnCard[1][0] = stim.spritesOnCard[2][0];
					break;	
				case 11:		
					// Keeps a stimulus that already repeats a sprite. Otherwise it copies one
					// random card's sprite onto a different random card, so exactly two cards
					// match.
					if(stim.spritesOnCard[0][0] == stim.spritesOnCard[1][0] || 
						stim.spritesOnCard[0][0] == stim.spritesOnCard[2][0] ||
						stim.spritesOnCard[1][0] == stim.spritesOnCard[2][0])
						continue;
					int firstSame = UnityEngine.Random.Range(0,3);
					int additional = firstSame;
					while(firstSame == additional)
						additional = UnityEngine.Random.Range(0,3);

					stim.spritesOnCard[firstSame][0] = stim.spritesOnCard[additional][0];
					break;	
				case 12:
				case 13:
					int total = 6;
					if(level == 13)
						total = 8;

					// Trims random cards, never below one image, until the three cards total fewer
					// than 6 or 8 images.
					while(stim.spritesOnCard[0].Count + stim.spritesOnCard[1].Count + 
						stim.spritesOnCard[2].Count >= total)
					{
						int cardIdx = UnityEngine.Random.Range(0,3);
						if(stim.spritesOnCard[cardIdx].Count == 1)
							continue;
						stim.spritesOnCard[cardIdx].RemoveAt(0);
					}
					break;			
				case 14:
					// Half the time the cards get three distinct sprites with one or two images
					// each. Otherwise card 1's sprite is copied to card 0 or card 2, and every
					// card shows one image.
					List<int> tmpSpriteIdx = GetDifferent(stim.NumCards, 0, ALERConst.NUM_RES_SPRITES-1);

					int maxImg;
					if(UnityEngine.Random.Range(0, 2) == 0)
					{
						maxImg = 2;
					}
					else
					{
						if(UnityEngine.Random.Range(0, 2) == 0)
							tmpSpriteIdx[0] = tmpSpriteIdx[1];
						else
							tmpSpriteIdx[2] = tmpSpriteIdx[1];
						maxImg = 1;
					}

					for(int j = 0; j < stim.NumCards; j++)
					{
						stim.FillSpritesOnCardWithSame(j, tmpSpriteIdx[j], UnityEngine.Random.Range(1, maxImg+1));
					}
					break;		
				case 15:
				case 16:
				case 17:
					int maxAllowed = 4;
					if(level == 16)
						maxAllowed = 6;
					else if (level == 17)
						maxAllowed = 8;

					// Levels 15 and 16 redraw freely, while level 17 uses four distinct sprites,
					// makes the last two cards share one and then shuffles. The loop repeats while
					// some sprite's summed image count exceeds 4, 6 or 8, so an accepted stimulus
					// never reaches the relevant threshold of 5, 7 or 9.
					int maxTotalFound;
					do
					{
						if(level < 17)
						{	
							for(int cardIdx = 0; cardIdx < stim.NumCards; cardIdx++)
							{
								stim.FillSpritesOnCardWithSame(cardIdx, UnityEngine.Random.Range(0,ALERConst.NUM_RES_SPRITES-1), 
									UnityEngine.Random.Range(ald.irrelNumImgOnCardMin, ald.irrelNumImgOnCardMax+1));
							}
						}
						else 
						{
							List<int> numSpritesOfEach = GetDifferent(stim.NumCards, 0, ALERConst.NUM_RES_SPRITES-1);
							//last two cards share a sprite
							numSpritesOfEach[3] = numSpritesOfEach[2];
							for(int j = 0; j < stim.NumCards; j++)
							{
								stim.FillSpritesOnCardWithSame(j, numSpritesOfEach[j], 
									UnityEngine.Random.Range(ald.irrelNumImgOnCardMin, ald.irrelNumImgOnCardMax+1));
							}
							stim.ShuffleCards();
						}

						maxTotalFound = 0;
						int numSpritesFound;
						for(int i3 = 0; i3 < ALERConst.NUM_RES_SPRITES; i3++)
						{
							numSpritesFound = 0;
							for(int cardIdx = 0; cardIdx < stim.NumCards; cardIdx++)
							{
								if(stim.spritesOnCard[cardIdx][0] == i3)
								{
									numSpritesFound += stim.spritesOnCard[cardIdx].Count;
									if(numSpritesFound > maxAllowed)
										break;
								}
							}
							if(numSpritesFound > maxAllowed)
							{
								maxTotalFound = numSpritesFound;
								break;
							}
						}

					}while(maxTotalFound > maxAllowed);
					break;
				}

			}	
		}
		return stims;

	}
}
