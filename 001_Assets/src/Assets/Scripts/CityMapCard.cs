/*
 * Models one square card of a grid-shaped city map, with a connection kind on each of its four
 * sides, and the rules for creating and editing those connections. Cards share one row-major list
 * and find their neighbours by position in it. The constructor rolls random sides for cards on one
 * colour of a checkerboard. FillGap then derives each remaining card's sides from the neighbours
 * facing it, and rebuilds the south neighbour when a card would be a dead end. InsertOneway later
 * turns two-way links into one-way pairs while keeping each affected card passable. Equality and
 * hashing compare position, map size and the four sides only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CityMapCard
{
    /// <summary>
    /// Shared list of the map's cards in row-major order, so card (x, y) sits at index y * width +
    /// x; several cards hold the same list, and FillGap can replace entries in it.
    /// </summary>
    private List<CityMapCard> cityMap = null;

    public int cardPosX = -1;
    public int cardPosY = -1;
    public int cityMapWidth = -1;
    public int cityMapHeight = -1;
    /// <summary>
    /// Index of this card in that list, computed once in the constructor; e.g. width 4 and position
    /// (2, 1) give 6.
    /// </summary>
    public int cardIdx = -1;

    private bool CardIsOnTopBorder { get { return cardPosY == 0; } }
    private bool CardIsOnBottomBorder { get { return cardPosY == cityMapHeight - 1; } }
    private bool CardIsOnLeftBorder { get { return cardPosX == 0; } }
    private bool CardIsOnRightBorder { get { return cardPosX == cityMapWidth - 1; } }
    private bool CardIsOnBorder { get { return CardIsOnTopBorder || CardIsOnBottomBorder || CardIsOnLeftBorder || CardIsOnRightBorder; } }

    /// <summary>
    /// Returns the card at (x, y), or null when the position is off the map, no list was given, or
    /// the list does not yet hold the computed index.
    /// </summary>
    private CityMapCard GetCardAtPos(int x, int y)
    {
        if (((object)cityMap) == null
            || x < 0 || x >= cityMapWidth
            || y < 0 || y >= cityMapHeight)
        {
            return null;
        }

        var idx = y * cityMapWidth + x;

        if (idx >= cityMap.Count)
        {
            return null;
        }

        return cityMap[idx];
    }

    /// <summary>
    /// Off-map neighbours come back as null; y grows southwards, so north is y - 1.
    /// </summary>
    public CityMapCard NorthNeighbor { get { return GetCardAtPos(cardPosX, cardPosY - 1); } }
    public CityMapCard SouthNeighbor { get { return GetCardAtPos(cardPosX, cardPosY + 1); } }
    public CityMapCard WestNeighbor { get { return GetCardAtPos(cardPosX - 1, cardPosY); } }
    public CityMapCard EastNeighbor { get { return GetCardAtPos(cardPosX + 1, cardPosY); } }

    /// <summary>
    /// Always holds four entries in north, east, south, west order, so the direction constants can
    /// index it; off-map entries are null. A new list is built on every read.
    /// </summary>
    public List<CityMapCard> Neighbors
    {
        get
        {
            return new List<CityMapCard>
            {
                NorthNeighbor,
                EastNeighbor,
                SouthNeighbor,
                WestNeighbor,
            };
        }
    }

    /// <summary>
    /// Maps a direction to the one facing it, e.g. EAST (1) gives WEST (3); any value other than
    /// the four directions returns WAY_UNUSED.
    /// </summary>
    public static int OppositeIdx(int dirIdx)
    {
        // [north, east, south, west]
        switch (dirIdx)
        {
            case NORTH:
                return SOUTH;
            case EAST:
                return WEST;
            case SOUTH:
                return NORTH;
            case WEST:
                return EAST;
        }

        return WAY_UNUSED;
    }

    /// <summary>
    /// Collects the neighbours that can move into this card, meaning those whose side facing this
    /// card is bothDirs or toOutside; this card's own sides are not consulted. neighborPoss
    /// receives, in the same order, the direction of each returned neighbour as seen from this
    /// card, so result[i] lies in direction neighborPoss[i].
    /// </summary>
    public List<CityMapCard> GetConnectedNeighbors(out List<int> neighborPoss)
    {
        var result = new List<CityMapCard>();
        neighborPoss = new List<int>();

        // [north, east, south, west]

        var tmpCard = NorthNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[SOUTH] == ConnectionKind.bothDirs || tmpCard.connections[SOUTH] == ConnectionKind.toOutside)
            {
                result.Add(tmpCard);
                neighborPoss.Add(NORTH);
            }
        }
        tmpCard = EastNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[WEST] == ConnectionKind.bothDirs || tmpCard.connections[WEST] == ConnectionKind.toOutside)
            {
                result.Add(tmpCard);
                neighborPoss.Add(EAST);
            }
        }
        tmpCard = SouthNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[NORTH] == ConnectionKind.bothDirs || tmpCard.connections[NORTH] == ConnectionKind.toOutside)
            {
                result.Add(tmpCard);
                neighborPoss.Add(SOUTH);
            }
        }
        tmpCard = WestNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[EAST] == ConnectionKind.bothDirs || tmpCard.connections[EAST] == ConnectionKind.toOutside)
            {
                result.Add(tmpCard);
                neighborPoss.Add(WEST);
            }
        }

        return result;
    }

    /// <summary>
    /// ShortestPaths counts a side as an outgoing step when it is bothDirs or toOutside;
    /// InsertOneway builds a one-way link by setting toOutside on one card and toInside on the
    /// facing side of the neighbour.
    /// </summary>
    public enum ConnectionKind
    {
        noConnected,
        toOutside,
        toInside,
        bothDirs
    }
    /// <summary>
    /// One entry per side, indexed by NORTH, EAST, SOUTH, WEST; it starts as all noConnected, and
    /// the constructor replaces the array for pre-filled corner cards.
    /// </summary>
    public ConnectionKind[] connections = new ConnectionKind[4];

    public const int NORTH = 0;
    public const int EAST = 1;
    public const int SOUTH = 2;
    public const int WEST = 3;
    public const int WAY_UNUSED = -1;
    public const int WRONG_WAY = -2;

    /// <summary>
    /// Rotates the four sides a quarter turn per step: with [north, east, south, west] = [a, b, c,
    /// d], 90 or -270 gives [b, c, d, a], -90 gives [d, a, b, c], and 180 or -180 gives [c, d, a,
    /// b] by applying 90 twice. Any other angle, including 0 and 270, leaves the sides unchanged.
    /// </summary>
    public void RotateConnections(int angle)
    {
        switch (angle)
        {
            case 90:
            case -270:
            {
                // rotate west to north
                var tmp = connections[NORTH];
                // Shifts each entry down one index, so the old north value saved in tmp wraps
                // around into the west slot.
                for (int i = 0; i < connections.Length - 1; i++)
                {
                    connections[i] = connections[i + 1];
                }
                connections[WEST] = tmp;
                break;
            }
            case -90:
            {
                // rotate north to west
                var tmp = connections[WEST];
                // Shifts each entry up one index starting from the end, so the saved west value
                // wraps into the north slot.
                for (int i = connections.Length - 1; i > 0; i--)
                {
                    connections[i] = connections[i - 1];
                }
                connections[NORTH] = tmp;
                break;
            }
            case -180:
            case 180:
            {
                RotateConnections(90);
                RotateConnections(90);
                break;
            }
        }
    }

    public string sightAtPlaceName;
    public int sightAtPlaceIdx = -1;
    public bool sightWasVisited = false;

    public bool isStartPoint = false;
    public bool isGoalPoint = false;

    /// <summary>
    /// Places the card at (posX, posY) in a map of mapW by mapH cards. Only pre-filled checkerboard
    /// squares get sides here; the other squares keep all noConnected until FillGap derives their
    /// sides from these.
    /// </summary>
    public CityMapCard(int posX, int posY, int mapW, int mapH, List<CityMapCard> aCityMap)
    {
        cardPosX = posX;
        cardPosY = posY;
        cityMapWidth = mapW;
        cityMapHeight = mapH;
        cardIdx = cardPosY * cityMapWidth + cardPosX;
        cityMap = aCityMap;

        // cards are filled in a checkerboard pattern
        if (cardPosY % 2 == 0)
        {
            alreadyFilled = (cardPosX % 2 == 0);
        }
        else
        {
            alreadyFilled = (cardPosX % 2 == 1);
        }

        // set unconnected borders
        if (alreadyFilled)
        {
            if (CardIsOnTopBorder)
            {
                if (CardIsOnLeftBorder)
                {
                    // left and bottom only
                    connections = new ConnectionKind[]
                    {
                            /* NORTH */ ConnectionKind.noConnected,
                            /* EAST */ ConnectionKind.bothDirs,
                            /* SOUTH */ ConnectionKind.bothDirs,
                            /* WEST */ ConnectionKind.noConnected
                    };
                    return;
                }
                if (CardIsOnRightBorder)
                {
                    // right and bottom only
                    connections = new ConnectionKind[]
                    {
                            /* NORTH */ ConnectionKind.noConnected,
                            /* EAST */ ConnectionKind.noConnected,
                            /* SOUTH */ ConnectionKind.bothDirs,
                            /* WEST */ ConnectionKind.bothDirs
                    };
                    return;
                }
            }
            else if (CardIsOnBottomBorder)
            {
                if (CardIsOnLeftBorder)
                {
                    // top and right only
                    connections = new ConnectionKind[]
                    {
                            /* NORTH */ ConnectionKind.bothDirs,
                            /* EAST */ ConnectionKind.bothDirs,
                            /* SOUTH */ ConnectionKind.noConnected,
                            /* WEST */ ConnectionKind.noConnected
                    };
                    return;
                }
                if (CardIsOnRightBorder)
                {
                    // top and left only
                    connections = new ConnectionKind[]
                    {
                            /* NORTH */ ConnectionKind.bothDirs,
                            /* EAST */ ConnectionKind.noConnected,
                            /* SOUTH */ ConnectionKind.noConnected,
                            /* WEST */ ConnectionKind.bothDirs
                    };
                    return;
                }
            }

            // rand connections
            bool connectionsAreValid;
            // Rerolls until the result is valid. Each side independently becomes bothDirs or
            // noConnected with equal chance, giving 16 equally likely patterns.
            do
            {
                int numConnectedDirs = 0;
                for (int i = 0; i < connections.Length; i++)
                {
                    connections[i] = (UnityEngine.Random.Range(0, 2) == 0) ?
                        /* true */ ConnectionKind.bothDirs :
                        /* false */ ConnectionKind.noConnected;

                    if (connections[i] == ConnectionKind.bothDirs)
                    {
                        numConnectedDirs++;
                    }
                }

                // Border cards need at least two links and interior cards may not have exactly
                // one, so a pre-filled card is never a dead end; an interior card with no links is
                // still allowed and stays empty.
                if (CardIsOnBorder)
                {
                    // at least 2
                    connectionsAreValid = (numConnectedDirs > 1);
                }
                else
                {
                    // anything but exactly 1
                    connectionsAreValid = (numConnectedDirs != 1);
                }

                // no connections to outside of map
                if (connectionsAreValid)
                {
                    if ((CardIsOnTopBorder && connections[NORTH] != ConnectionKind.noConnected)
                        || (CardIsOnRightBorder && connections[EAST] != ConnectionKind.noConnected)
                        || (CardIsOnBottomBorder && connections[SOUTH] != ConnectionKind.noConnected)
                        || (CardIsOnLeftBorder && connections[WEST] != ConnectionKind.noConnected))
                    {
                        connectionsAreValid = false;
                    }
                }
            }
            while (!connectionsAreValid);
        }
    }

    /// <summary>
    /// Copies position, map size, the shared map list reference, sight data, start and goal flags,
    /// and a separate copy of the sides. alreadyFilled, sightWasVisited and hasToken are not copied
    /// and stay at their defaults.
    /// </summary>
    public CityMapCard(CityMapCard other)
    {
        cardPosX = other.cardPosX;
        cardPosY = other.cardPosY;
        cityMapWidth = other.cityMapWidth;
        cityMapHeight = other.cityMapHeight;
        cardIdx = other.cardIdx;
        cityMap = other.cityMap;

        sightAtPlaceName = other.sightAtPlaceName;
        sightAtPlaceIdx = other.sightAtPlaceIdx;
        isStartPoint = other.isStartPoint;
        isGoalPoint = other.isGoalPoint;

        connections = new ConnectionKind[other.connections.Length];
        Array.Copy(other.connections, connections, other.connections.Length);
    }

    /// <summary>
    /// With exact set, the four sides must match in kind. Otherwise every non-noConnected kind is
    /// treated as bothDirs first, so only whether a side is linked counts. E.g. [toOutside,
    /// noConnected, toInside, noConnected] and [bothDirs, noConnected, bothDirs, noConnected]
    /// differ exactly but match otherwise.
    /// </summary>
    public bool CompareConnections(CityMapCard other, bool exact)
    {
        if (exact)
        {
            return /* [north, east, south, west] */
            (this.connections[0] == other.connections[0])
            && (this.connections[1] == other.connections[1])
            && (this.connections[2] == other.connections[2])
            && (this.connections[3] == other.connections[3]);
        }
        else
        {
            // Works on copies, so the normalisation does not change either card's own sides.
            var tmpLeft = new ConnectionKind[connections.Length];
            Array.Copy(connections, tmpLeft, connections.Length);
            for (int i = 0; i < tmpLeft.Length; i++)
            {
                if (tmpLeft[i] != ConnectionKind.noConnected)
                {
                    tmpLeft[i] = ConnectionKind.bothDirs;
                }
            }

            var tmpRight = new ConnectionKind[other.connections.Length];
            Array.Copy(other.connections, tmpRight, other.connections.Length);
            for (int i = 0; i < tmpRight.Length; i++)
            {
                if (tmpRight[i] != ConnectionKind.noConnected)
                {
                    tmpRight[i] = ConnectionKind.bothDirs;
                }
            }

            return /* [north, east, south, west] */
            (tmpLeft[0] == tmpRight[0])
            && (tmpLeft[1] == tmpRight[1])
            && (tmpLeft[2] == tmpRight[2])
            && (tmpLeft[3] == tmpRight[3]);
        }
    }

    /// <summary>
    /// Derives an unfilled card's sides from its neighbours: each side whose neighbour has a
    /// non-noConnected side facing back becomes bothDirs, and sides not set keep their earlier
    /// value. Returns true at once for filled cards. It also returns true, after marking the card
    /// filled, when the card ends up with zero, two, three or four links; zero links leave it
    /// empty.
    /// </summary>
    public bool FillGap()
    {
        if (alreadyFilled)
        {
            return true;
        }

        CityMapCard tmpCard;
        int neighborWasfilled = 0;

        /*[north, east, south, west]*/
        tmpCard = NorthNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[SOUTH] != ConnectionKind.noConnected)
            {
                connections[NORTH] = ConnectionKind.bothDirs;
                neighborWasfilled++;
            }
        }
        tmpCard = EastNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[WEST] != ConnectionKind.noConnected)
            {
                connections[EAST] = ConnectionKind.bothDirs;
                neighborWasfilled++;
            }
        }
        tmpCard = SouthNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[NORTH] != ConnectionKind.noConnected)
            {
                connections[SOUTH] = ConnectionKind.bothDirs;
                neighborWasfilled++;
            }
        }
        tmpCard = WestNeighbor;
        if (tmpCard != null)
        {
            if (tmpCard.connections[EAST] != ConnectionKind.noConnected)
            {
                connections[WEST] = ConnectionKind.bothDirs;
                neighborWasfilled++;
            }
        }

        // the last way out; force card creation from south
        if (neighborWasfilled == 1)
        {
            if (connections[SOUTH] == ConnectionKind.noConnected
                && !CardIsOnBottomBorder)
            {
                int neighborIdx = (cardPosY + 1) * cityMapWidth + cardPosX;

                for (int i = 0; i < 20; i++)
                {
                    // The new card replaces the old entry in the shared list, so later neighbour
                    // reads see its sides.
                    cityMap[neighborIdx] = new CityMapCard(cardPosX, cardPosY + 1, cityMapWidth, cityMapHeight, cityMap);
                    if (cityMap[neighborIdx].connections[NORTH] != ConnectionKind.noConnected)
                    {
                        connections[SOUTH] = ConnectionKind.bothDirs;
                        alreadyFilled = true;
                        return true;
                    }
                }
            }
            return false;
        }
        else
        {
            alreadyFilled = true;
            return true;
        }
    }

    /// <summary>
    /// True when no side is linked; ShortestPaths leaves such cards out of its graph.
    /// </summary>
    public bool CardIsEmpty
    {
        get
        {
            return /* [north, east, south, west] */
            (this.connections[0] == ConnectionKind.noConnected)
            && (this.connections[1] == ConnectionKind.noConnected)
            && (this.connections[2] == ConnectionKind.noConnected)
            && (this.connections[3] == ConnectionKind.noConnected);
        }
    }

    public bool hasToken;

    /// <summary>
    /// Combines the same eight values that == and Equals compare, shifting the hash left one bit
    /// and xoring in the next value at each step. Because the sides are included, changing a card's
    /// connections changes its hash, so they must stay unchanged while the card is a dictionary
    /// key, as in ShortestPaths.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = cardPosX.GetHashCode();
        hash = (hash << 1) ^ cardPosY.GetHashCode();
        hash = (hash << 1) ^ cityMapWidth.GetHashCode();
        hash = (hash << 1) ^ cityMapHeight.GetHashCode();
        // alreadyFilled could be calculated
        hash = (hash << 1) ^ connections[0].GetHashCode();
        hash = (hash << 1) ^ connections[1].GetHashCode();
        hash = (hash << 1) ^ connections[2].GetHashCode();
        hash = (hash << 1) ^ connections[3].GetHashCode();
        return hash;
    }

    /// <summary>
    /// Set by the constructor for checkerboard squares and by FillGap once a card's sides are
    /// settled; not part of equality or the hash.
    /// </summary>
    public bool alreadyFilled;

    /// <summary>
    /// Value equality over position, map size and the four sides. The casts to object compare
    /// references without calling this operator again; two nulls are equal, and a null and a card
    /// are not.
    /// </summary>
    public static bool operator ==(CityMapCard x, CityMapCard y)
    {
        if (((object)x) == null && ((object)y) == null)
        {
            return true;
        }
        if (((object)x) == null || ((object)y) == null)
        {
            return false;
        }

        return x.cardPosX == y.cardPosX &&
            x.cardPosY == y.cardPosY &&
            x.cityMapWidth == y.cityMapWidth &&
            x.cityMapHeight == y.cityMapHeight &&
            x.connections[0] == y.connections[0] &&
            x.connections[1] == y.connections[1] &&
            x.connections[2] == y.connections[2] &&
            x.connections[3] == y.connections[3]
             ;
    }

    /// <summary>
    /// Exact negation of ==, written out field by field.
    /// </summary>
    public static bool operator !=(CityMapCard x, CityMapCard y)
    {
        if (((object)x) == null && ((object)y) == null)
        {
            return false;
        }
        if (((object)x) == null || ((object)y) == null)
        {
            return true;
        }

        return x.cardPosX != y.cardPosX ||
            x.cardPosY != y.cardPosY ||
            x.cityMapWidth != y.cityMapWidth ||
            x.cityMapHeight != y.cityMapHeight ||
            x.connections[0] != y.connections[0] ||
            x.connections[1] != y.connections[1] ||
            x.connections[2] != y.connections[2] ||
            x.connections[3] != y.connections[3]
             ;
    }

    /// <summary>
    /// Compares the same fields as ==; a null argument gives false.
    /// </summary>
    public bool Equals(CityMapCard other)
    {
        if (((object)other) == null)
        {
            return false;
        }
        return cardPosX == other.cardPosX &&
            cardPosY == other.cardPosY &&
            cityMapWidth == other.cityMapWidth &&
            cityMapHeight == other.cityMapHeight &&
            connections[0] == other.connections[0] &&
            connections[1] == other.connections[1] &&
            connections[2] == other.connections[2] &&
            connections[3] == other.connections[3]
             ;
    }

    /// <summary>
    /// Requires the exact same runtime type, then compares the same fields as ==.
    /// </summary>
    public override bool Equals(object obj)
    {
        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        // Return true if the fields match:
        CityMapCard cityMapCard = (CityMapCard)obj;
        return cardPosX == cityMapCard.cardPosX &&
            cardPosY == cityMapCard.cardPosY &&
            cityMapWidth == cityMapCard.cityMapWidth &&
            cityMapHeight == cityMapCard.cityMapHeight &&
            connections[0] == cityMapCard.connections[0] &&
            connections[1] == cityMapCard.connections[1] &&
            connections[2] == cityMapCard.connections[2] &&
            connections[3] == cityMapCard.connections[3]
             ;
    }

    /// <summary>
    /// Turns one two-way link of this card into a one-way pair, picking the side and the direction
    /// at random. A try only acts if the chosen side is bothDirs. The neighbour's facing side is
    /// saved, then one of the two sides becomes toOutside and the other toInside. The change is
    /// kept only if both cards still pass WayOutExists; otherwise both sides are restored. After
    /// 100 tries without success it logs an error and returns false.
    /// </summary>
    public bool InsertOneway()
    {
        int numTries = 0;
        bool wasSet = false;
        do
        {
            numTries++;

            int neighborDir = UnityEngine.Random.Range(0, 4);
            if (this.connections[neighborDir] == ConnectionKind.bothDirs)
            {
                var oppositeIdx = OppositeIdx(neighborDir);

                ConnectionKind backupNeighbor = ConnectionKind.noConnected;

                /*[north, east, south, west]*/
                backupNeighbor = Neighbors[neighborDir].connections[oppositeIdx];
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    this.connections[neighborDir] = ConnectionKind.toOutside;
                    Neighbors[neighborDir].connections[oppositeIdx] = ConnectionKind.toInside;
                }
                else
                {
                    this.connections[neighborDir] = ConnectionKind.toInside;
                    Neighbors[neighborDir].connections[oppositeIdx] = ConnectionKind.toOutside;
                }

                if (WayOutExists() && Neighbors[neighborDir].WayOutExists())
                {
                    wasSet = true;
                }
                else
                {
                    // This side was bothDirs before the try, so restoring it needs no saved value.
                    this.connections[neighborDir] = ConnectionKind.bothDirs;
                    Neighbors[neighborDir].connections[oppositeIdx] = backupNeighbor;
                }
            }
        }
        while (!wasSet && numTries < 100);

        if (!wasSet)
        {
            Debug.LogError("Can't InsertOneway()");
        }
        return wasSet;
    }

    // only way out in two directions
    bool WayOutExists()
    {
        /*[north, east, south, west]*/
        ConnectionKind searchKind = ConnectionKind.bothDirs;

        // first normal way out exists
        foreach (var item in this.connections)
        {
            // WayOutExists returns true at once if any side is bothDirs, since such a side serves
            // both to enter and to leave the card.
            if (item == searchKind)
            {
                return true;
            }
        }

        // or oneway; search opposite oneway
        for (int i = 0; i < 4; i++)
        {
            // Otherwise the card needs one one-way side going in and another going out: each
            // linked side i looks for a different side j with the opposite one-way kind. E.g.
            // [toInside, toOutside, noConnected, noConnected] passes, while [toInside, toInside,
            // noConnected, noConnected] and a card with no links fail.
            if (connections[i] != ConnectionKind.noConnected)
            {
                var lookAt = (
                    connections[i] == ConnectionKind.toOutside ?
                    ConnectionKind.toInside :
                    ConnectionKind.toOutside
                );
                for (int j = 0; j < 4; j++)
                {
                    if (j != i)
                    {
                        if (connections[j] == lookAt)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        // nop
        return false;
    }
}
