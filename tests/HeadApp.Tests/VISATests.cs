using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// VISA: fill the empty places of a city map with the right pieces.
public class VISATests
{
    // the piece that fits a place of the game's current map
    static string FittingPiece(CityMapCard card)
    {
        // True for each side that has a connection.
        var c = card.connections.Select(k => k != CityMapCard.ConnectionKind.noConnected).ToArray();
        int n = c.Count(x => x);
        // Two connections are a line when sides 0 and 2 are both connected or both unconnected,
        // and a corner otherwise.
        return n == 4 ? "CrossPiece" : n == 3 ? "T_Piece" : c[0] == c[2] ? "LinePiece" : "CornerPiece";
    }

    // the places to tap from the start past every sight to the goal, moving as the game's map connections allow
    static List<int> Walk(List<CityMapCard> map)
    {
        // Every place with a sight gets one bit in the mask of sights seen.
        var sights = Enumerable.Range(0, map.Count).Where(i => map[i].sightAtPlaceIdx >= 0).ToList();
        System.Func<int, int> bit = i => sights.Contains(i) ? 1 << sights.IndexOf(i) : 0;
        // A search state is a place plus the mask of sights passed so far, so the same place can
        // be visited again with more sights seen.
        var first = (map.FindIndex(c => c.isStartPoint), 0);
        first.Item2 = bit(first.Item1);
        var prev = new Dictionary<(int, int), (int, int)> { [first] = (-1, -1) };
        var queue = new Queue<(int, int)>(new[] { first });
        while (queue.Count > 0)
        {
            var (at, seen) = queue.Dequeue();
            // With 3 sights the full mask is (1 << 3) - 1 = 7; the goal counts only once every
            // sight is in the mask.
            if (seen == (1 << sights.Count) - 1 && map[at].isGoalPoint)
            {
                var way = new List<int>();
                // The start has no predecessor, so it is not in the list: the start is not tapped.
                for (var st = (at, seen); prev[st].Item1 >= 0; st = prev[st]) way.Insert(0, st.Item1);
                return way;
            }
            for (int to = 0; to < map.Count; to++)
            {
                var next = (to, seen | bit(to));
                // A move is allowed when the target lists the current place among its connected
                // neighbours. The search goes breadth first, so the first way found has the fewest
                // taps.
                if (!prev.ContainsKey(next) && map[to].GetConnectedNeighbors(out _).Contains(map[at])) { prev[next] = (at, seen); queue.Enqueue(next); }
            }
        }
        // No way from the start past every sight to the goal.
        return null;
    }

    // one piece dragged to its place, one to a place it does not fit: the check shows the wrong piece and its points; mended and walked, the session is saved
    [Fact]
    public void OnePieceRightOneWrongShowsTheFeedbackAndTheWalkedMapIsSaved()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VISATrainingScene VISA");
            s.Do("wait 3");
            var game = UnityEngine.Object.FindObjectOfType<VISATrainingSceneScript>();
            // currentTask is a private field, read by reflection.
            var task = (VISATask)typeof(VISATrainingSceneScript).GetField("currentTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            int a = task.cardsToInsertIdx[0], b = task.cardsToInsertIdx[1];
            // The wrong piece is a line, or a cross when place b needs a line, so it never fits b.
            string right = FittingPiece(task.map[a]), fitsB = FittingPiece(task.map[b]), wrong = fitsB == "LinePiece" ? "CrossPiece" : "LinePiece";
            s.Do("drag " + right + " MapPiece" + a);
            s.Do("wait 3");
            // Only one of the two places is filled, so the check cannot start yet.
            Assert.DoesNotContain("rightContinueBtn", s.Show());
            s.Do("drag " + wrong + " MapPiece" + b);
            Assert.Contains("rightContinueBtn [button]", s.Show());
            s.Do("click rightContinueBtn");
            string screen = s.Show();
            Assert.Contains("One piece does not fit.", screen);
            Assert.Contains("PointsText \"+2\"", screen);
            Assert.Contains("PointsText \"-1\"", screen);
            s.Do("wait 5");
            // +2 for the right piece, -1 for the wrong one: 100 becomes 101.
            Assert.Contains("scoreTextLeft \"101 /", s.Show());
            s.Do("click instructionEndButton");
            // The wrong piece goes back to the panel first, to empty place b.
            s.Do("drag MapPiece" + b + " cityMapPiecesPanel");
            s.Do("drag " + fitsB + " MapPiece" + b);
            s.Do("wait 3"); // a piece dropped askew turns into place first
            s.Do("click rightContinueBtn");
            s.Do("wait 5");
            Assert.Contains("rightContinueBtn [button] \"Find the way\"", s.Show());
            // Walk returns null when no way exists, and then this loop throws.
            foreach (int i in Walk(task.map)) s.Do("click MapPiece" + i);
            Assert.Contains("You found the shortest way!", s.Show());
            s.Do("click instructionEndButton");
            s.Do("wait 5");
            int score = int.Parse(Regex.Match(s.Show(), "scoreTextLeft \"(\\d+)").Groups[1].Value);
            Assert.True(score > 101);
            var sessions = SessionsOnServer.Overview("VISA");
            Assert.Single(sessions);
            Assert.Equal(score, (int)sessions[0]["GamePoints"]);
        }
    }
}
