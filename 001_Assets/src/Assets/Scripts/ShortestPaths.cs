/*
 * Computes shortest step counts between the linked cards of a city map and the shortest tour
 * through a chosen list of cards. The constructor numbers every non-empty card and adds a step of
 * length 1 for each side that is bothDirs or toOutside. It then runs Floyd–Warshall to fill an
 * all-pairs distance table and a next-hop table, which NumStepsBetweenCards and WalkPath read.
 * NumStepsOfTour is a coroutine that runs a dynamic program over subsets of the tour's cards on
 * top of the distance table and reports its result through a callback. Cards are looked up by
 * value equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShortestPaths
{
    /// <summary>
    /// False when at least one ordered pair of linked cards has no path; one-way links can cause
    /// this even when the reverse path exists.
    /// </summary>
    public bool IsFullyConnected { get; private set; }

    const int PATH_NONE = -1;

    /// <summary>
    /// Distances[i, j] is the fewest steps from node i to node j, or int.MaxValue when j cannot be
    /// reached.
    /// </summary>
    int[,] Distances;
    /// <summary>
    /// PathHelpers[i, j] is the next node after i on a shortest path to j; it is i itself when i
    /// equals j, and PATH_NONE when j is unreachable.
    /// </summary>
    int[,] PathHelpers;

    /// <summary>
    /// Node numbers follow the order of the non-empty cards in the list passed to the constructor.
    /// </summary>
    Dictionary<CityMapCard, int> Cmc2Idx;
    Dictionary<int, CityMapCard> Idx2Cmc;

    /// <summary>
    /// Enumerates every subset of subpathLength entries taken from completePath after its first
    /// entry, which is the tour start, in lexicographic order of position. idxMap holds the chosen
    /// positions counted from completePath[1]; e.g. for [s, a, b, c] and length 2 it yields [a, b],
    /// [a, c], [b, c]. The same array is reused for each result, so a caller must finish with one
    /// before taking the next. A length above the number of entries after the start throws.
    /// </summary>
    private static IEnumerable<int[]> TspForAllSubpaths(int[] completePath, int subpathLength)
    {
        var completePathLenght = completePath.Length - 1;
        if (subpathLength > completePathLenght)
        {
            throw new Exception();
        }

        var result = new int[subpathLength];

        var idxMap = new int[subpathLength];
        for (int i = 0; i < subpathLength; i++)
        {
            idxMap[i] = i;
        }
        Array.Copy(completePath, 1, result, 0, subpathLength);
        yield return result;

        while (true)
        {
            int i;
            // Finds the rightmost position that can still advance: position i may go up to i + n -
            // subpathLength, where n is the count of entries after the start. When no position can
            // advance, the enumeration ends.
            for (i = subpathLength - 1; i >= 0; i--)
            {
                if (idxMap[i] != i + completePathLenght - subpathLength)
                {
                    break;
                }
            }
            if (i < 0)
            {
                // finished
                yield break;
            }

            // Advances that position and places every later one directly after it, which gives the
            // next subset in order.
            ++idxMap[i];
            for (int j = i + 1; j < subpathLength; j++)
            {
                idxMap[j] = idxMap[j - 1] + 1;
            }
            for (int j = 0; j < subpathLength; j++)
            {
                result[j] = completePath[idxMap[j] + 1];
            }
            yield return result;
        }
    }

    /// <summary>
    /// Dictionary key for the dynamic program: the set of visited tour nodes plus the node where
    /// the subpath ends. Equality compares the set regardless of order, so keys built from
    /// differently ordered arrays match.
    /// </summary>
    private class TspSubPath
    {
        public int endNodeIdx { get; private set; }
        public HA.HashableSet<int> visitedNodeIndices { get; private set; }

        public TspSubPath(int _endNodeIdx)
        {
            endNodeIdx = _endNodeIdx;
            visitedNodeIndices = new HA.HashableSet<int>(_endNodeIdx);
        }

        /// <summary>
        /// Takes the visited nodes from an array and throws if a node repeats or if the end node is
        /// not among them.
        /// </summary>
        public TspSubPath(int[] _visitedNodeIndices, int _endNodeIdx)
        {
            endNodeIdx = _endNodeIdx;
            var containsEndNode = false;
            visitedNodeIndices = new HA.HashableSet<int>();
            foreach (var item in _visitedNodeIndices)
            {
                if (item == endNodeIdx)
                {
                    containsEndNode = true;
                }
                if (!visitedNodeIndices.Add(item))
                {
                    throw new Exception();
                }
            }
            if (!containsEndNode)
            {
                throw new Exception();
            }
        }


        /// <summary>
        /// Builds the same kind of key but leaves out excludeThisIdx, giving the set before the
        /// last step to that node; throws when the excluded node is the end node itself.
        /// </summary>
        public TspSubPath(int[] _visitedNodeIndices, int _endNodeIdx, int excludeThisIdx)
        {
            if (excludeThisIdx == _endNodeIdx)
            {
                throw new Exception();
            }

            endNodeIdx = _endNodeIdx;
            var containsEndNode = false;
            visitedNodeIndices = new HA.HashableSet<int>();
            foreach (var item in _visitedNodeIndices)
            {
                if (item != excludeThisIdx)
                {
                    if (item == endNodeIdx)
                    {
                        containsEndNode = true;
                    }
                    if (!visitedNodeIndices.Add(item))
                    {
                        throw new Exception();
                    }
                }
            }
            if (!containsEndNode)
            {
                throw new Exception();
            }
        }

        public override int GetHashCode()
        {
            return endNodeIdx.GetHashCode() << 1 ^ visitedNodeIndices.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var other = (TspSubPath)obj;
            return this.endNodeIdx == other.endNodeIdx && this.visitedNodeIndices.SetEquals(other.visitedNodeIndices);
        }

        public bool Equals(TspSubPath other)
        {
            if (((object)other) == null)
            {
                return false;
            }
            return this.endNodeIdx == other.endNodeIdx && this.visitedNodeIndices.SetEquals(other.visitedNodeIndices);
        }
        public static bool operator ==(TspSubPath x, TspSubPath y)
        {
            if (((object)x) == null && ((object)y) == null)
            {
                return true;
            }
            if (((object)x) == null || ((object)y) == null)
            {
                return false;
            }
            return x.endNodeIdx == y.endNodeIdx && x.visitedNodeIndices.SetEquals(y.visitedNodeIndices);
        }
        public static bool operator !=(TspSubPath x, TspSubPath y)
        {
            if (((object)x) == null && ((object)y) == null)
            {
                return false;
            }
            if (((object)x) == null || ((object)y) == null)
            {
                return true;
            }
            return x.endNodeIdx != y.endNodeIdx || !x.visitedNodeIndices.SetEquals(y.visitedNodeIndices);
        }
    }

    /// <summary>
    /// Coroutine that passes to finishedCallback the fewest steps for a walk that starts at
    /// tour[0], visits every card in the tour and ends at its last card, using the shortest
    /// distances between cards. Throws for a null tour or one with fewer than two cards, for a card
    /// that is not among the graph's non-empty cards, and, through TspSubPath, for a card listed
    /// twice. The work grows roughly as 2^n · n² for n cards.
    /// </summary>
    public System.Collections.IEnumerator NumStepsOfTour
        (List<CityMapCard> tour, Action<int> finishedCallback)
    {
        var startTime = DateTime.Now;
        var numFrames = 0;
        var numIterations = 0;
        // from https://en.wikipedia.org/wiki/Held%E2%80%93Karp_algorithm
        if (tour == null || tour.Count < 2)
        {
            throw new Exception();
        }

        var tourLenth = tour.Count;
        var tourIndices = new int[tourLenth];

        // Translates each card to its node number; the catch rethrows with the card's list
        // position and coordinates to identify the card that was not found.
        for (int i = 0; i < tourLenth; i++)
        {
            var nodeIdx = -1;
            try
            {
                nodeIdx = Cmc2Idx[tour[i]];
            }
            catch
            {
                throw new Exception(
                    String.Format("looking up idx {0} x {1} y {2}",
                        i,
                        tour[i].cardPosX,
                        tour[i].cardPosY)
                );
            }
            tourIndices[i] = nodeIdx;
        }
        var startNodeIdx = tourIndices[0];
        var endNodeIdx = tourIndices[tourLenth - 1];

        var subpathLengths = new Dictionary<TspSubPath, int>();
        // Base case: a subpath made of one node k costs the direct distance from the start to k.
        for (int i = 1; i < tourLenth; i++)
        {
            var k = tourIndices[i];
            var key = new TspSubPath(k);
            subpathLengths[key] = Distances[startNodeIdx, k];
        }

        int subpathSize = 2;
        // Builds costs for ever larger sets: for a set S and an end e in S, cost(S, e) is the
        // smallest cost(S without e, m) + distance(m, e) over the other members m. E.g. for tour
        // [s, a, b], cost({a, b}, b) = distance(s, a) + distance(a, b).
        while (subpathSize < tourLenth)
        {
            foreach (var subpathIndices in TspForAllSubpaths(tourIndices, subpathSize))
            {
                foreach (var subpathEndIdx in subpathIndices)
                {
                    var subpath = new TspSubPath(subpathIndices, subpathEndIdx);

                    int foundLen = -1;
                    foreach (var m in subpathIndices)
                    {
                        if (m != subpathEndIdx)
                        {
                            var subpathBeforeEndIdx = new TspSubPath(subpathIndices, m, subpathEndIdx);
                            var len = subpathLengths[subpathBeforeEndIdx] + Distances[m, subpathEndIdx];
                            if (foundLen == -1 || len < foundLen)
                            {
                                foundLen = len;
                            }

                            // Yields null every 2000 inner steps, which in a Unity coroutine
                            // resumes on a later frame and so spreads the work over frames;
                            // numFrames counts these pauses for the log.
                            if (++numIterations % 2000 == 0)
                            {
                                yield return null;
                                numFrames++;
                            }
                        }
                    }

                    if (foundLen == -1)
                    {
                        throw new Exception();
                    }

                    subpathLengths[subpath] = foundLen;
                }
            }

            ++subpathSize;
        }

        // The final key holds every tour node except the start and ends at the last card; its cost
        // is the length of the whole tour.
        var lastKey = new TspSubPath(tourIndices, endNodeIdx, startNodeIdx);

        Debug.Log(String.Format("calculated shortest way in {0} frames, {1} interations and {2} millisecs.",
            numFrames, numIterations, (DateTime.Now - startTime).TotalMilliseconds));
        finishedCallback(subpathLengths[lastKey]);
    }

    /// <summary>
    /// Fewest steps from startCard to endCard, or int.MaxValue when endCard is unreachable; both
    /// must be non-empty cards of the map, or the dictionary lookup throws.
    /// </summary>
    public int NumStepsBetweenCards(CityMapCard startCard, CityMapCard endCard)
    {
        return Distances[Cmc2Idx[startCard], Cmc2Idx[endCard]];
    }

    /// <summary>
    /// Yields the cards of one shortest path, start and end included, by following next-hop
    /// entries. Nothing is yielded when no path exists, and only startCard when both cards are the
    /// same. E.g. if the next hops run a → b → c, walking from a to c yields a, b, c.
    /// </summary>
    public IEnumerable<CityMapCard> WalkPath(CityMapCard startCard, CityMapCard endCard)
    {
        var startIdx = Cmc2Idx[startCard];
        var endIdx = Cmc2Idx[endCard];
        if (PathHelpers[startIdx, endIdx] == PATH_NONE)
        {
            yield break;
        }

        yield return startCard;
        while (startIdx != endIdx)
        {
            startIdx = PathHelpers[startIdx, endIdx];
            yield return Idx2Cmc[startIdx];
        }
    }

    /// <summary>
    /// Yields one directed pair (card, neighbour) for each side that is bothDirs or toOutside,
    /// checking sides in north, east, south, west order. A toInside side adds nothing here, because
    /// the step into this card comes from the neighbour's own side.
    /// </summary>
    private static IEnumerable<HA.Tuple<CityMapCard, CityMapCard>> ForEachEdge(List<CityMapCard> cityMap)
    {
        foreach (var item in cityMap)
        {
            if (item.connections[0] == CityMapCard.ConnectionKind.bothDirs
                || item.connections[0] == CityMapCard.ConnectionKind.toOutside)
            {
                yield return new HA.Tuple<CityMapCard, CityMapCard>(item, item.NorthNeighbor);
            }
            if (item.connections[1] == CityMapCard.ConnectionKind.bothDirs
                || item.connections[1] == CityMapCard.ConnectionKind.toOutside)
            {
                yield return new HA.Tuple<CityMapCard, CityMapCard>(item, item.EastNeighbor);
            }
            if (item.connections[2] == CityMapCard.ConnectionKind.bothDirs
                || item.connections[2] == CityMapCard.ConnectionKind.toOutside)
            {
                yield return new HA.Tuple<CityMapCard, CityMapCard>(item, item.SouthNeighbor);
            }
            if (item.connections[3] == CityMapCard.ConnectionKind.bothDirs
                || item.connections[3] == CityMapCard.ConnectionKind.toOutside)
            {
                yield return new HA.Tuple<CityMapCard, CityMapCard>(item, item.WestNeighbor);
            }
        }
    }

    /// <summary>
    /// Only non-empty cards become nodes; each edge's neighbour is looked up by value, so it must
    /// be one of these cards.
    /// </summary>
    public ShortestPaths(List<CityMapCard> cityMap)
    {
        var Nodes = new List<CityMapCard>();
        Cmc2Idx = new Dictionary<CityMapCard, int>();
        Idx2Cmc = new Dictionary<int, CityMapCard>();
        foreach (var item in cityMap)
        {
            if (!item.CardIsEmpty)
            {
                Cmc2Idx[item] = Nodes.Count;
                Idx2Cmc[Nodes.Count] = item;
                Nodes.Add(item);
            }
        }

        int numNodes = Nodes.Count;

        // init
        Distances = new int[numNodes, numNodes];
        PathHelpers = new int[numNodes, numNodes];

        // Starts with distance 0 and the node itself as next hop on the diagonal, and unreachable
        // everywhere else.
        for (int i = 0; i < numNodes; i++)
        {
            for (int j = 0; j < numNodes; j++)
            {
                if (i == j)
                {
                    Distances[i, j] = 0;
                    PathHelpers[i, j] = i;
                }
                else
                {
                    Distances[i, j] = int.MaxValue;
                    PathHelpers[i, j] = PATH_NONE;
                }
            }
        }

        // Each outgoing side is one step, with the neighbour as the next hop.
        foreach (var item in ForEachEdge(Nodes))
        {
            int i = Cmc2Idx[item.a];
            int j = Cmc2Idx[item.b];
            Distances[i, j] = 1;
            PathHelpers[i, j] = j;
        }

        // Stays true for a map with no linked cards, because the loops then never run.
        this.IsFullyConnected = true;
        var last = numNodes - 1;
        // Floyd–Warshall: after pass k, paths may route through nodes 0..k, and a shorter route
        // through k takes the next hop of its i-to-k part. The int.MaxValue checks keep
        // unreachable legs from being added together.
        for (int k = 0; k < numNodes; k++)
        {
            for (int i = 0; i < numNodes; i++)
            {
                for (int j = 0; j < numNodes; j++)
                {
                    if (Distances[i, k] != int.MaxValue
                        && Distances[k, j] != int.MaxValue
#pragma warning disable
                        && Distances[i, j] > Distances[i, k] + Distances[k, j])
#pragma warning restore
                    {
                        Distances[i, j] = Distances[i, k] + Distances[k, j];
                        PathHelpers[i, j] = PathHelpers[i, k];
                    }
                    // During the last pass each entry is final once it has been updated, so any
                    // remaining int.MaxValue marks an unreachable pair.
                    if (k == last)
                    {
                        if (Distances[i, j] == int.MaxValue)
                        {
                            this.IsFullyConnected = false;
                        }
                    }
                }
            }
        }
    }
}
