/*
 * Builds one random city-map puzzle on a width-by-height grid of cards, and repeats the whole
 * build until one attempt passes every check. Each attempt seeds Unity's random generator, fills
 * gaps with roads and picks a start card, a goal card and numWaypoints sight cards. It then
 * inserts oneways, requires ShortestPaths to find the map fully connected, and picks
 * numMissingCards road cards for the player to put back. After a successful build, the minimum
 * tour length is taken from minStepsPre or computed by a coroutine, and only then is the callback
 * invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HAExtensionMethods;

public class VISATask
{
    private VISA_LevelDescription levelDescription;

    /// <summary>
    /// Row-major grid: the card at column x and row y sits at index y * mapWidth + x, matching the
    /// fill order in the constructor.
    /// </summary>
    public List<CityMapCard> map;

    private ShortestPaths shortestPaths;

    public int numMinSightsSteps = 0; // the minimum steps through all sights (to see, if the user found the shortest way)

    public int randSeed = 0; // to repeat this map build

    /// <summary>
    /// Indices into map of the cards taken out for the player to insert; after a successful build
    /// there are exactly numMissingCards of them.
    /// </summary>
    public List<int> cardsToInsertIdx;

    VISADataSaver DS
    {
        get
        {
            return VISADataSaver.instance;
        }
    }

    public VISATask(VISA_LevelDescription aLevelDescription, bool useWaylengthTask, MonoBehaviour coroutineStarter, int randSeedInit, int minStepsPre, Action callback)
    {
        levelDescription = aLevelDescription;
        var placesToVisit = TextParser.Instance.GetValueArraySplit("PlacesToVisit", ';', -1);
        var buildError = true;

        var tryIdx = 0;

        randSeed = randSeedInit;
        List<CityMapCard> tour = null;

        while (buildError)
        {
            // A given nonzero seed is used only for the first attempt; a zero seed and every later
            // attempt take the clock ticks, so randSeed ends up holding the seed of the attempt
            // that succeeded.
            if (randSeed == 0 || tryIdx > 0)
            {
                randSeed = (int)System.DateTime.Now.Ticks;
            }

            UnityEngine.Random.InitState(randSeed);
            tryIdx++;
            buildError = false;

            // fill all the map nodes with empty city nodes
            map = new List<CityMapCard>();
            // Cards are created row by row, and each card gets the shared map list.
            for (int i = 0; i < levelDescription.mapHeigth; i++)
            {
                for (int j = 0; j < levelDescription.mapWidth; j++)
                {
                    map.Add(new CityMapCard(j, i, levelDescription.mapWidth, levelDescription.mapHeigth, map));
                }
            }

            // fill all the gaps with roads
            for (int i = 0; i < map.Count; i++)
            {
                // A single card that cannot fill its gap discards the whole attempt.
                var ret = map[i].FillGap();
                if (!ret)
                {
                    buildError = true;
                    break;
                }
            }

            // set random city nodes as sightseeing places
            if (!buildError)
            {
                var randomSights = new List<int>();
                for (int i = 0; i < 13; i++)
                {
                    randomSights.Add(i);
                }

                // Keeps the last numWaypoints of the shuffled sight indices 0 to 12; with
                // numWaypoints 4, the first 9 are removed, and a value above 13 would give
                // RemoveRange a negative count, which throws.
                randomSights.MultiListShuffle();
                randomSights.RemoveRange(0, randomSights.Count - levelDescription.numWaypoints);


                tour = new List<CityMapCard>();
                for (int i = 0; i < map.Count; i++)
                {
                    if (!map[i].CardIsEmpty)
                    {
                        tour.Add(map[i]);
                    }
                }

                // Keeps numWaypoints + 2 random non-empty cards: the first is the start, the last
                // is the goal, and the numWaypoints cards in between get one sight each.
                tour.MultiListShuffle();
                tour.RemoveRange(0, tour.Count - levelDescription.numWaypoints - 2);

                for (int i = 0; i < tour.Count; i++)
                {
                    // Start and goal are only flagged in the way-length task, but these two cards
                    // never get a sight either way.
                    if (i == 0)
                    {
                        // set up a place as the tour start
                        if (useWaylengthTask)
                        {
                            tour[i].isStartPoint = true;
                        }
                    }
                    else if (i == tour.Count - 1)
                    {
                        if (useWaylengthTask)
                        {
                            tour[i].isGoalPoint = true;
                        }
                    }
                    else
                    {
                        // Middle card i takes randomSights[i - 1], so placesToVisit needs an entry
                        // for every index that can be chosen, up to 12.
                        tour[i].sightAtPlaceIdx = randomSights[i - 1];
                        tour[i].sightAtPlaceName = placesToVisit[randomSights[i - 1]];
                    }
                }

                // insert oneways in some of the not picture places
                buildError = !InsertOneways();

                if (!buildError)
                {
                    // Connectivity is checked after the oneways are placed, so a oneway that cuts
                    // off part of the map discards the attempt.
                    shortestPaths = new ShortestPaths(map);

                    if (!shortestPaths.IsFullyConnected)
                    {
                        buildError = true;
                    }

                    // insert missing cards
                    cardsToInsertIdx = new List<int>();
                    if (!buildError)
                    {
                        // to make the deletion of the road cards a little bit more random, we either only fill in the cards in
                        // the even rows or in the odd rows. This leads to different maps if the user tries it along.

                        var takeEvenRows = UnityEngine.Random.Range(0, 2);

                        // takeEvenRows is 0 or 1, and the filter keeps a checkerboard: with 0, row
                        // 0 keeps columns 1, 3, ... and row 1 keeps columns 0, 2, ..., so no two
                        // candidates touch side by side or above each other.
                        for (int row = 0; row < levelDescription.mapHeigth; row++)
                        {
                            for (int col = 0; col < levelDescription.mapWidth; col++)
                            {
                                if (((row % 2) == 0 && (col % 2) == takeEvenRows) ||
                                    ((row % 2) == 1 && (col % 2) != takeEvenRows))
                                {
                                    continue;
                                }

                                var curIdx = row * levelDescription.mapWidth + col;

                                // Only plain road cards qualify; start, goal and sight cards are
                                // never removed.
                                if (!map[curIdx].CardIsEmpty && !map[curIdx].isStartPoint && !map[curIdx].isGoalPoint && map[curIdx].sightAtPlaceIdx < 0)
                                {
                                    cardsToInsertIdx.Add(curIdx);
                                }
                            }
                        }

                        // Too few candidates discards the attempt; otherwise a random
                        // numMissingCards of them are kept.
                        if (cardsToInsertIdx.Count < levelDescription.numMissingCards)
                        {
                            buildError = true;
                        }
                        else
                        {
                            cardsToInsertIdx.MultiListShuffle();
                            cardsToInsertIdx.RemoveRange(0, cardsToInsertIdx.Count - levelDescription.numMissingCards);
                        }
                    }
                }
            }
        }

        // With minStepsPre nonzero the callback runs inside this constructor, before the caller
        // holds the new object; with zero it runs later from the coroutine, and numMinSightsSteps
        // stays 0 until then.
        if (minStepsPre == 0)
        {
            coroutineStarter.StartCoroutine(shortestPaths.NumStepsOfTour(tour, (int numMSS) =>
            {
                numMinSightsSteps = numMSS;
                callback();
            }));
        }
        else
        {
            numMinSightsSteps = minStepsPre;
            callback();
        }

        // tryIdx counts every attempt, including the one that succeeded.
        Debug.Log("num trails to build map: " + tryIdx);
    }

    private bool InsertOneways()
    {
        // During the constructor numMinSightsSteps is still 0 here, since it is set only after the
        // build loop, so the test reduces to numOneways > 0.
        if (levelDescription.numOneways > 0 && numMinSightsSteps == 0)
        {
            var nonEmptyCards = new List<CityMapCard>();
            for (int i = 0; i < map.Count; i++)
            {
                if (!map[i].CardIsEmpty)
                {
                    nonEmptyCards.Add(map[i]);
                }
            }

            nonEmptyCards.MultiListShuffle();
            // Picks numOneways random non-empty cards; a failed InsertOneway on any of them makes
            // the caller discard the attempt.
            nonEmptyCards.RemoveRange(0, nonEmptyCards.Count - levelDescription.numOneways);
            for(int i = 0; i < nonEmptyCards.Count; i++)
            {
                var ret = nonEmptyCards[i].InsertOneway();
                if (!ret)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns 0 for equal indices without further checks, the shortest-path step count when both
    /// indices are in range and both cards are non-empty, and Int32.MaxValue otherwise as a no-path
    /// value.
    /// </summary>
    private int StepsBetweenCards(int startIdx, int endIdx)
    {
        if (startIdx == endIdx)
        {
            return 0;
        }
        
        if (map != null && startIdx >= 0 && startIdx < map.Count && endIdx >= 0 && endIdx < map.Count)
        {
            var startCard = map[startIdx];
            var endCard = map[endIdx];
            if (!startCard.CardIsEmpty && !endCard.CardIsEmpty)
            {
                return shortestPaths.NumStepsBetweenCards(startCard, endCard);
            }
        }

        return Int32.MaxValue;
    }
}
