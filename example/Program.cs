using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The start: does the engine's part. It builds the scenes, plays each typed command as input to
/// frames and prints what the scene shows.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        Application.LoadLevel(0);
        Player.Frames(1);
        Console.Write(View.Show());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length > 0)
            {
                Console.Write(Player.Play(line) ? View.Show() : "unknown command: " + line + "\n");
            }
        }
    }
}

/// <summary>
/// Builds the scenes "Tutorial" (index 0) and "Game" (index 1) in code, as the editor would have
/// laid them out; art is blank placeholder sprites told apart by name.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Each shape's four tile offsets from its origin, as x, y pairs.
    /// </summary>
    private static readonly int[][] shapes =
    {
        new[] { -1, 0, 0, 0, 1, 0, 2, 0 },
        new[] { 0, 0, 1, 0, 0, 1, 1, 1 },
        new[] { -1, 0, 0, 0, 1, 0, 0, 1 },
        new[] { -1, 0, 0, 0, 0, 1, 1, 1 },
        new[] { -1, 1, 0, 1, 0, 0, 1, 0 },
        new[] { -1, 1, -1, 0, 0, 0, 1, 0 },
        new[] { -1, 0, 0, 0, 1, 0, 1, 1 },
    };

    public static void Register()
    {
        Engine.AddScene("Tutorial", () => new GameObject("tutorial").AddComponent<Tutorial>());
        Engine.AddScene("Game", BuildGame);
    }

    private static void BuildGame()
    {
        GameObject car = Engine.Prefab("car");
        SpriteRenderer carRenderer = car.AddComponent<SpriteRenderer>();
        carRenderer.sprite = Art("car");
        carRenderer.sortingOrder = 1;
        car.AddComponent<Rigidbody2D>();
        car.AddComponent<CarMovement>();

        Sprite grass = Art("grass");
        Sprite road = Art("road");
        for (int x = 0; x < Grid.w; x += 1)
        {
            for (int y = 0; y < Grid.h; y += 1)
            {
                GameObject tile = new GameObject("background");
                tile.transform.position = new Vector3(x, y, 0);
                tile.AddComponent<SpriteRenderer>().sprite = grass;
                Roads roads = tile.AddComponent<Roads>();
                roads.roadSprite = road;
                roads.car = car.transform;
            }
        }

        GameObject spawner = new GameObject("spawner");
        spawner.transform.position = new Vector3(3, 5, 0);
        string[] spriteNames = { "unused", "job1", "job2", "house3", "house4", "house5", "park6", "park7", "park8", "park9" };
        Sprite[] sprites = spriteNames.Select(Art).ToArray();
        spawner.AddComponent<Spawner>().groups = shapes.Select(offsets => Shape(offsets, spawner, sprites)).ToArray();

        Score score = new GameObject("score keeper").AddComponent<Score>();
        score.scoreText = Ui<Text>("score", null);
        score.highScoreText = Ui<Text>("high score", null);
        score.gameOverButton = Ui<Button>("banner", null);
        score.gameOverText = Ui<Text>("banner text", score.gameOverButton.transform);
        score.gameOverText.text = "GAME OVER";
        score.gameOverButton.gameObject.SetActive(false);
        score.b3 = Ui<Button>("place", null);
        score.b3.onClick = score.b3.gameObject.AddComponent<setBool>().PlaceButtonBool;
        score.b4 = Ui<Button>("rotate", null);
        score.b4.onClick = score.b4.gameObject.AddComponent<rotateBool>().RotateBoolOnce;
        Button end = Ui<Button>("end", null);
        end.onClick = score.RestartLevel;
        score.restartText = Ui<Text>("end label", end.transform);
        score.restartText.text = "End";
    }

    private static GameObject Shape(int[] offsets, GameObject spawner, Sprite[] sprites)
    {
        GameObject shape = Engine.Prefab("shape");
        for (int i = 0; i < offsets.Length; i += 2)
        {
            GameObject tile = new GameObject("tile");
            tile.transform.parent = shape.transform;
            tile.transform.localPosition = new Vector3(offsets[i], offsets[i + 1], 0);
            tile.AddComponent<SpriteRenderer>();
        }
        Group group = shape.AddComponent<Group>();
        group.spawnObject = spawner;
        group.sprites = sprites;
        return shape;
    }

    private static T Ui<T>(string name, Transform parent) where T : Component, new()
    {
        GameObject ui = new GameObject(name);
        if (parent != null)
        {
            ui.transform.parent = parent;
        }
        return ui.AddComponent<T>();
    }

    private static Sprite Art(string name)
    {
        return new Sprite { name = name };
    }
}

/// <summary>
/// Plays input to frames of one fixed step, as a player would give it; each command ends with two
/// frames without input, so that what it started shows.
/// </summary>
public static class Player
{
    public const float step = 1f / 30f;

    /// <summary>
    /// Plays one typed command; false, and nothing played, when it is unknown.
    /// </summary>
    public static bool Play(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        bool timed = float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds);
        Dictionary<string, Vector2> directions = new Dictionary<string, Vector2>
        {
            ["left"] = -Vector2.right, ["right"] = Vector2.right, ["up"] = Vector2.up, ["down"] = -Vector2.up,
        };
        if (words.Length == 1 && Enum.GetNames<KeyCode>().Contains(words[0]))
        {
            Hold(Enum.Parse<KeyCode>(words[0]), 0f);
        }
        else if (words.Length == 3 && words[0] == "hold" && Enum.GetNames<KeyCode>().Contains(words[1]) && timed)
        {
            Hold(Enum.Parse<KeyCode>(words[1]), seconds);
        }
        else if (words.Length == 2 && words[0] == "swipe" && directions.ContainsKey(words[1]))
        {
            Swipe(directions[words[1]]);
        }
        else if (words.Length == 2 && words[0] == "click" && new[] { "place", "rotate", "end" }.Contains(words[1]))
        {
            Click(words[1]);
        }
        else if (words.Length == 2 && words[0] == "wait" && timed)
        {
            Frames((int)Math.Round(seconds / step));
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The key goes down for one frame, then stays held for the given seconds.
    /// </summary>
    public static void Hold(KeyCode key, float seconds)
    {
        Input.keysHeld.Add(key);
        Input.keysDown.Add(key);
        Frames(1);
        Input.keysDown.Clear();
        Frames((int)Math.Round(seconds / step));
        Input.keysHeld.Clear();
        Frames(2);
    }

    /// <summary>
    /// A touch begins, then moves 40 px in the given direction in the next frame.
    /// </summary>
    public static void Swipe(Vector2 direction)
    {
        Vector3 start = new Vector3(200f, 300f, 0f);
        Input.touches.Add(new Touch { phase = TouchPhase.Began, position = start });
        Frames(1);
        Input.touches[0] = new Touch { phase = TouchPhase.Moved, position = start + direction * 40f };
        Frames(1);
        Input.touches.Clear();
        Frames(2);
    }

    /// <summary>
    /// Clicks the shown button of that name; a hidden one is not found and nothing is clicked.
    /// </summary>
    public static void Click(string name)
    {
        foreach (Button button in Object.FindObjectsOfType<Button>().Where(b => b.name == name))
        {
            button.onClick();
        }
        Frames(3);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i += 1)
        {
            Engine.Frame(step);
        }
    }
}

/// <summary>
/// The stand-in for the renderer: the scene's name, the board with two characters a cell (the lowest
/// sprite and the one drawn over it), then the Texts and buttons that are shown.
/// </summary>
public static class View
{
    public static string Show()
    {
        StringBuilder text = new StringBuilder(Application.loadedLevelName + "\n");
        ILookup<(int, int), SpriteRenderer> cells = Object.FindObjectsOfType<SpriteRenderer>()
            .Where(r => r.sprite != null)
            .OrderBy(r => r.sortingOrder)
            .ToLookup(r => ((int)Math.Round(r.transform.position.x), (int)Math.Round(r.transform.position.y)));
        for (int y = Grid.h - 1; y >= 0 && cells.Count > 0; y -= 1)
        {
            for (int x = 0; x < Grid.w; x += 1)
            {
                SpriteRenderer[] here = cells[(x, y)].ToArray();
                text.Append(here.Length > 0 ? Letter(here[0]) : ' ');
                text.Append(here.Length > 1 ? Letter(here[here.Length - 1]) : ' ');
            }
            text.Append('\n');
        }
        foreach (Text label in Object.FindObjectsOfType<Text>())
        {
            text.Append(label.name + ": " + label.text + "\n");
        }
        IEnumerable<string> buttons = Object.FindObjectsOfType<Button>().Select(b => b.name + " at y " + Math.Round(b.transform.position.y));
        return text.Append("buttons: " + string.Join(", ", buttons) + "\n\n").ToString();
    }

    /// <summary>
    /// '.' grass, '#' road, 'c' a car; a tile's kind in capitals once placed in full colour, in small
    /// letters while faded.
    /// </summary>
    private static char Letter(SpriteRenderer renderer)
    {
        string name = renderer.sprite.name;
        char letter = name == "grass" ? '.' : name == "road" ? '#' : name[0];
        return name == "car" || renderer.color.a < 1f ? letter : char.ToUpperInvariant(letter);
    }
}
