/*
 * Loads the Game scene through the example's Scenes and Player code and checks how shapes spawn,
 * move, turn, get placed and score, and how the game ends, by asserting on scene objects, Grid,
 * Score and PlayerPrefs. Each test starts from a freshly built scene. Input is fed as whole frames
 * of key presses, swipes and clicks. Results are read back with Object.FindObjectsOfType, which
 * sees only active objects. Engine, Input, Grid, Score and PlayerPrefs are static and shared by
 * all tests, so parallel runs are turned off. Press, MoveUntilFree, SwipeToEdge and FillBoard
 * build longer moves out of single presses and swipes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static System.Math;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job of the game, then the rules they rest on. Each loads the Game scene through the
/// example's scene code and plays input to frames, as a player would.
/// </summary>
public class GameTests
{
    /// <summary>
    /// A static constructor runs once for the class, so the two scenes join the engine's list just
    /// once, however many tests run.
    /// </summary>
    static GameTests()
    {
        Scenes.Register();
    }

    /// <summary>
    /// xUnit makes a new instance for every test. LoadLevel only records the request: the first
    /// frame ends by destroying every root and building Game, and the next two frames give the new
    /// behaviours their Start and Update.
    /// </summary>
    public GameTests()
    {
        Application.LoadLevel("Game");
        Player.Frames(3);
    }

    [Fact]
    public void AKeyOnTheTutorialLoadsTheGame()
    {
        // The load is deferred here too, so the Game scene built by the constructor is torn down
        // at the end of the first of these frames.
        Application.LoadLevel("Tutorial");
        Player.Frames(3);
        Press(KeyCode.A);
        Assert.Equal("Game", Application.loadedLevelName);
        Assert.Single(Object.FindObjectsOfType<Group>());
    }

    [Fact]
    public void ShapesSpawnFadedAtTheSpawnerAndGoJobHousePark()
    {
        string[] kinds = { "job", "house", "park" };
        // These are bounds into the spawner's sprite array, in the order BuildGame gives it. Kind
        // k uses indices firstSprite[k] to firstSprite[k+1]-1, so job is 1–2, house 3–5 and park
        // 6–9, and index 0 belongs to no kind.
        int[] firstSprite = { 1, 3, 6, 10 };
        // The first shape's kind comes from its first tile's name, and later kinds are expected to
        // cycle from it: starting at house, the order is house, park, job.
        int kind = Array.IndexOf(kinds, Shape().transform.Cast<Transform>().First().name);
        for (int i = 0; i < 3; i += 1)
        {
            Group shape = Shape();
            int k = (kind + i) % 3;
            Assert.Equal((3f, 5f), (shape.transform.position.x, shape.transform.position.y));
            Assert.Equal(4, shape.transform.Cast<Transform>().Count(t => t.name == kinds[k]));
            Assert.All(shape.GetComponentsInChildren<SpriteRenderer>(), r =>
            {
                Assert.InRange(Array.IndexOf(shape.sprites, r.sprite), firstSprite[k], firstSprite[k + 1] - 1);
                Assert.Equal(0.65f, r.color.a);
            });
            // From the spawner's y 5, with tiles spanning two rows, moving up 0, 2 and then 4
            // presses lands the shapes on rows 5–6, 7–8 and 9–10, never over an earlier tile.
            Press(KeyCode.UpArrow, 2 * i);
            Press(KeyCode.Return);
        }
    }

    [Fact]
    public void AnArrowPressMovesOneCellAndAHeldKeyRepeats()
    {
        Transform shape = Shape().transform;
        // Ten left-right pairs must cancel out. The (3, 6) after one Up from the spawner's (3, 5)
        // checks this.
        for (int i = 0; i < 10; i += 1)
        {
            Press(KeyCode.LeftArrow);
            Press(KeyCode.RightArrow);
        }
        Press(KeyCode.UpArrow);
        Assert.Equal((3f, 6f), (shape.position.x, shape.position.y));
        // Holding for 0.9 s at 1/30 s a frame gives one key-down frame plus 27 held frames. From x
        // 3 the shape must end at 6: one cell for the press and two more from the hold repeating.
        Player.Hold(KeyCode.RightArrow, 0.9f);
        Assert.Equal((6f, 6f), (shape.position.x, shape.position.y));
    }

    [Fact]
    public void ASwipeMovesOneCellAndKeepsTheShapeOnTheBoard()
    {
        // A swipe spends four frames and moves the touch 40 px. One swipe up must move the shape
        // one cell, like an arrow.
        Player.Swipe(Vector2.up);
        Assert.Equal((3f, 6f), (Shape().transform.position.x, Shape().transform.position.y));
        // Each call starts where the previous one left the shape. The outermost tile must land
        // exactly on the border column or row.
        Assert.Equal(Grid.w - 1, SwipeToEdge(Vector2.right).Max(c => c.x));
        Assert.Equal(Grid.h - 1, SwipeToEdge(Vector2.up).Max(c => c.y));
        Assert.Equal(0, SwipeToEdge(-Vector2.right).Min(c => c.x));
        Assert.Equal(0, SwipeToEdge(-Vector2.up).Min(c => c.y));
    }

    [Fact]
    public void SpaceAndTheRotateButtonTurnEachTileAQuarterTurn()
    {
        foreach (Action turn in new Action[] { () => Press(KeyCode.Space), () => Player.Click("rotate") })
        {
            Transform[] tiles = Shape().transform.Cast<Transform>().ToArray();
            (float, float)[] turned = tiles.Select(t => (t.localPosition.y, -t.localPosition.x)).ToArray();
            // The expected turn maps each tile's local (x, y) to (y, -x), for example (1, 0) to
            // (0, -1). The tiles' own local positions must change, not the shape's angle.
            turn();
            Assert.Equal(turned, tiles.Select(t => (t.localPosition.x, t.localPosition.y)));
        }
    }

    [Fact]
    public void PlacingWritesTheTilesIntoTheGridInFullColourAndSpawnsTheNext()
    {
        foreach (Action place in new Action[] { () => Press(KeyCode.Return), () => Player.Click("place") })
        {
            Group group = Shape();
            Transform shape = group.transform;
            // On the first pass the board is empty, so no press may be needed. On the second pass
            // the new shape spawns over the first one's tiles and is moved up.
            MoveUntilFree(KeyCode.UpArrow);
            (int x, int y)[] cells = Cells(shape);
            place();
            // The Group component must be destroyed by placement, which the stub's == reports as
            // null. The tiles and their transforms stay.
            Assert.True(group == null);
            Assert.NotSame(group, Shape());
            // Grid.grid is indexed [x, y] by whole cell and must hold each placed tile's own
            // Transform.
            Assert.All(shape.Cast<Transform>(), t => Assert.Same(t, Grid.grid[(int)t.position.x, (int)t.position.y]));
            Assert.All(shape.GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(1f, r.color.a));
            // Placed tiles no longer follow input, so a Left press leaves their cells unchanged.
            Press(KeyCode.LeftArrow);
            Assert.Equal(cells, Cells(shape));
        }
    }

    [Fact]
    public void RoadsAppearUnderAButtonPlacementAndSendOutCars()
    {
        (int x, int y)[] cells = Cells(Shape().transform);
        // The click takes 3 frames. No road may show 9 frames after the click begins, but all
        // roads must be there by frame 17.
        Player.Click("place");
        Player.Frames(6);
        Assert.DoesNotContain(Object.FindObjectsOfType<SpriteRenderer>(), r => r.sprite.name == "road");
        Player.Frames(8);
        Assert.All(Object.FindObjectsOfType<Roads>(), road =>
        {
            SpriteRenderer ground = road.GetComponent<SpriteRenderer>();
            bool covered = cells.Contains(((int)road.transform.position.x, (int)road.transform.position.y));
            // Covered cells turn to road at sorting order -3, behind the car's 1. Every other cell
            // stays grass at 0.
            Assert.Equal(covered ? ("road", -3) : ("grass", 0), (ground.sprite.name, ground.sortingOrder));
        });

        CarMovement car = null;
        // This polls one frame at a time, for at most 90 s of frames (2700), until a car exists.
        for (int i = 0; i < 90 * 30 && car == null; i += 1)
        {
            Player.Frames(1);
            car = Object.FindObjectsOfType<CarMovement>().FirstOrDefault();
        }
        Vector3 start = car.transform.position;
        Assert.Contains(cells, c => Abs(start.x - c.x) < 0.5f && Abs(start.y - c.y) < 0.5f);
        Player.Frames(30);
        Vector3 moved = car.transform.position - start;
        // Over 30 frames, one second, the car must cover 2 units along a single axis. The two axes
        // sum to 2 and their product is 0, to three decimals.
        Assert.Equal(2f, Abs(moved.x) + Abs(moved.y), 3);
        Assert.Equal(0f, moved.x * moved.y, 3);
        Assert.Contains(car.GetComponent<SpriteRenderer>().color, new[] { Color.red, Color.blue, Color.yellow, Color.green, Color.cyan });
        // The car must still be alive 87 frames after it is first found and gone by 91, about
        // three seconds in all.
        Player.Frames(57);
        Assert.False(car == null);
        Player.Frames(4);
        Assert.True(car == null);
    }

    [Fact]
    public void TheScoreAndHighScoreTextsShowTheirValues()
    {
        PlayerPrefs.SetInt("highScore", 7);
        Press(KeyCode.Return);
        MoveUntilFree(KeyCode.UpArrow);
        Press(KeyCode.Return);
        Assert.True(Score.score > 0);
        Assert.Equal((Score.score.ToString(), "7"), (Label("score").text, Label("high score").text));
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(100000, false)]
    [InlineData(100000, true)]
    public void WhenNoShapeFitsTheGameEndsAndOnlyAScoreAboveTheHighScoreIsSaved(int highScore, bool noCellLeft)
    {
        // PlayerPrefs is kept in a file beyond the run, so each case sets its own starting high
        // score.
        PlayerPrefs.SetInt("highScore", highScore);
        // Every cell but the shape's is taken, so once it is placed no cell is left empty.
        (int x, int y)[] cells = Cells(Shape().transform);
        for (int i = 0; i < Grid.w && noCellLeft; i += 1)
        {
            for (int j = 0; j < Grid.h; j += 1)
            {
                Grid.grid[i, j] = cells.Contains((i, j)) ? null : new GameObject("tile").transform;
            }
        }
        // On a filled board one Return places the shape in the last free cells. Otherwise no press
        // is made and FillBoard fills the board by play.
        Press(KeyCode.Return, noCellLeft ? 1 : 0);
        FillBoard();
        // Only active buttons are found, so place and rotate must be hidden.
        Assert.Equal(new[] { "banner", "end" }, Object.FindObjectsOfType<Button>().Select(b => b.name));
        bool beaten = Score.score > highScore;
        // A stored 0 must be beaten by any positive score, and 100000 by none.
        Assert.Equal(highScore == 0, beaten);
        Assert.Equal((beaten ? "NEW HIGH SCORE!!!" : "GAME OVER", "Restart"), (Label("banner text").text, Label("end label").text));
        Assert.Equal(beaten ? Score.score : highScore, PlayerPrefs.GetInt("highScore"));
        float y = Label("banner text").transform.position.y;
        Player.Frames(1);
        Assert.True(Label("banner text").transform.position.y > y);
    }

    [Fact]
    public void TheEndButtonEndsTheGameThenRestartsIt()
    {
        Press(KeyCode.Return);
        MoveUntilFree(KeyCode.UpArrow);
        Press(KeyCode.Return);
        Assert.True(Score.score > 0);
        // Pressing End mid-game must bring the game-over state. The same button, then labelled
        // Restart, must start afresh.
        Player.Click("end");
        Assert.Equal(new[] { "banner", "end" }, Object.FindObjectsOfType<Button>().Select(b => b.name));
        Assert.Equal("Restart", Label("end label").text);
        Player.Click("end");
        Assert.Equal(("0", "End"), (Label("score").text, Label("end label").text));
        // Every cell must be null or destroyed, and the stub's == counts both as null.
        Assert.All(Grid.grid.Cast<Transform>(), t => Assert.True(t == null));
        Assert.Equal(4, Cells(Shape().transform).Length);
    }

    [Fact]
    public void SSetsTheStoredHighScoreToZero()
    {
        PlayerPrefs.SetInt("highScore", 9);
        Press(KeyCode.S);
        Assert.Equal(0, PlayerPrefs.GetInt("highScore"));
        Assert.Equal("0", Label("high score").text);
    }

    [Fact]
    public void APlacementOverATileOrOffTheBoardPlacesNothing()
    {
        // The next shape spawns on the cells just filled, so the second Return lands over tiles.
        Press(KeyCode.Return);
        Group shape = Shape();
        int placed = Grid.grid.Cast<Transform>().Count(t => t != null);
        Press(KeyCode.Return);
        // Five left presses from x 3 take the origin to -2, which the -1 after one Right confirms.
        // A Return there, off the board, must place nothing.
        Press(KeyCode.LeftArrow, 5);
        Press(KeyCode.Return);
        Assert.Same(shape, Shape());
        Assert.Equal(placed, Grid.grid.Cast<Transform>().Count(t => t != null));
        Press(KeyCode.RightArrow);
        Assert.Equal(-1f, shape.transform.position.x);
    }

    [Fact]
    public void ATileScoresForNeighboursOfAnotherKindOnly()
    {
        Press(KeyCode.Return);
        // Unturned tiles span two rows, so from y 5 the second shape sits at rows 1–2 and the
        // third at 9–10. Neither touches the first, so only the last placement can score.
        Press(KeyCode.DownArrow, 4);
        Press(KeyCode.Return);
        Press(KeyCode.UpArrow, 4);
        Press(KeyCode.Return);
        MoveUntilFree(KeyCode.DownArrow);
        (int other, int same) = Neighbours(Shape().transform);
        Press(KeyCode.Return);
        // This asserts that the setup really gives same-kind contact, so the score must come from
        // other-kind sides alone.
        Assert.True(same > 0);
        Assert.Equal(other, Score.score);
    }

    private static Group Shape() => Object.FindObjectsOfType<Group>().Single();

    private static Text Label(string name) => Object.FindObjectsOfType<Text>().Single(t => t.name == name);

    /// <summary>
    /// Positions are float sums, so they are rounded to whole cells.
    /// </summary>
    private static (int x, int y)[] Cells(Transform shape) => shape.Cast<Transform>().Select(t => ((int)Mathf.Round(t.position.x), (int)Mathf.Round(t.position.y))).ToArray();

    private static bool OnBoard(int x, int y) => x >= 0 && x < Grid.w && y >= 0 && y < Grid.h;

    private static bool Free(int x, int y) => OnBoard(x, y) && Grid.grid[x, y] == null;

    /// <summary>
    /// Each press spans three frames: key down for one, no hold, then two idle.
    /// </summary>
    private static void Press(KeyCode key, int times = 1)
    {
        for (int i = 0; i < times; i += 1)
        {
            Player.Hold(key, 0f);
        }
    }

    private static void MoveUntilFree(KeyCode key)
    {
        // The loop stops after Grid.h presses even if no free spot comes up.
        for (int i = 0; i < Grid.h && !Cells(Shape().transform).All(c => Free(c.x, c.y)); i += 1)
        {
            Press(key);
        }
    }

    /// <summary>
    /// How many placed neighbours of another kind, and of the same kind, the shape's tiles have.
    /// </summary>
    private static (int other, int same) Neighbours(Transform shape)
    {
        // Kinds are compared by tile name. Counting is per tile side, so a placed tile touching
        // two of the shape's tiles counts twice.
        bool[] sameKind = (from t in shape.Cast<Transform>()
                           from d in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) }
                           let x = (int)t.position.x + d.Item1
                           let y = (int)t.position.y + d.Item2
                           where OnBoard(x, y) && Grid.grid[x, y] != null
                           select Grid.grid[x, y].name == t.name).ToArray();
        return (sameKind.Count(same => !same), sameKind.Count(same => same));
    }

    /// <summary>
    /// Swipes the shape well past the board's edge that way; its tiles must all stay on the board.
    /// </summary>
    private static (int x, int y)[] SwipeToEdge(Vector2 direction)
    {
        for (int i = 0; i < Grid.h; i += 1)
        {
            Player.Swipe(direction);
        }
        (int x, int y)[] cells = Cells(Shape().transform);
        Assert.All(cells, c => Assert.True(OnBoard(c.x, c.y)));
        return cells;
    }

    /// <summary>
    /// Places each new shape on the first cells where one of its turns fits, with keys, until none
    /// fits; the game must be over then and only then.
    /// </summary>
    private static void FillBoard()
    {
        // Each shape covers four cells, so at most w*h/4 can fit. The extra pass reaches the
        // no-fit check.
        for (int placed = 0; placed <= Grid.w * Grid.h / 4; placed += 1)
        {
            (int x, int y)[] moves = { };
            for (int turn = 0; turn < 4 && moves.Length == 0; turn += 1)
            {
                // The first try uses no turn, then each try adds a quarter turn, covering all
                // four.
                Press(KeyCode.Space, turn == 0 ? 0 : 1);
                (int x, int y)[] cells = Cells(Shape().transform);
                // Offsets from -w to w-1 and from -h to h-1 reach every cell from any start. The
                // first free offset found is used.
                moves = Enumerable.Range(-Grid.w, 2 * Grid.w).SelectMany(x => Enumerable.Range(-Grid.h, 2 * Grid.h).Select(y => (x, y)))
                    .Where(m => cells.All(c => Free(c.x + m.x, c.y + m.y))).ToArray();
            }
            // Game over must be set exactly when no turn of the shape fits anywhere.
            Assert.Equal(moves.Length == 0, Grid.gameOver);
            if (moves.Length == 0)
            {
                return;
            }
            // Arrows move one cell a press, so |offset| presses each way reach the cells that were
            // found.
            Press(moves[0].x > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow, Abs(moves[0].x));
            Press(moves[0].y > 0 ? KeyCode.UpArrow : KeyCode.DownArrow, Abs(moves[0].y));
            Press(KeyCode.Return);
        }
        Assert.Fail("the board never filled");
    }
}
