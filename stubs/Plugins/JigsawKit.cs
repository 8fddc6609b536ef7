// Stand-in for the jigsaw puzzle kit (PuzzleGenerator_Runtime, PuzzleController, GameController, CameraController):
// a plain stand-in with no dragging or drawing. The generator loads an image (a path, a file:// URL, or an http(s)
// URL - GAME_HOST_MAP maps its host as for UnityWebRequest), cuts it into rows x cols pieces (child objects
// "Piece <row>_<col>" of a new "Puzzle" object, each with a SpriteRenderer of its part of the image) and sets
// `puzzle` a frame later. The user's dragging is the host's part: PuzzleController.PlacePiece(index) / PlaceAll().
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class PuzzleGenerator_Runtime : MonoBehaviour
{
    public PuzzleController puzzle;
    public Texture2D image;
    public Texture2D subElement;
    public bool decomposeToBottom = true, decomposeToLeft = true, decomposeToRight = true, decomposeToTop = true;
    public int cols = 4, rows = 3;

    /// <summary>Loads the image and, some frames later, sets `puzzle` to the new puzzle (left unset if the image cannot be loaded).</summary>
    public void CreateFromExternalImage(string imagePath) => StartCoroutine(Generate(imagePath));

    private IEnumerator Generate(string imagePath)
    {
        Task<byte[]> load = Load(imagePath);
        while (!load.IsCompleted) yield return null;
        var texture = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(imagePath ?? "") };
        if (load.IsFaulted || !texture.LoadImage(load.Result))
        {
            Debug.LogWarning("PuzzleGenerator: cannot load the image '" + imagePath + "'" + (load.IsFaulted ? ": " + load.Exception.GetBaseException().Message : ""));
            yield break;
        }
        image = texture;
        yield return null;
        var sides = new List<Vector2>();
        if (decomposeToLeft) sides.Add(new Vector2(-1, 0));
        if (decomposeToRight) sides.Add(new Vector2(1, 0));
        if (decomposeToTop) sides.Add(new Vector2(0, 1));
        if (decomposeToBottom) sides.Add(new Vector2(0, -1));
        if (sides.Count == 0) sides.Add(new Vector2(-1, 0));
        PuzzleController created = new GameObject("Puzzle").AddComponent<PuzzleController>();
        created.Build(texture, subElement, Math.Max(1, rows), Math.Max(1, cols), sides);
        puzzle = created;
    }

    private static Task<byte[]> Load(string path)
    {
        try
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (!path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return Task.FromResult(File.ReadAllBytes(path.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(path).LocalPath : path));
            string url = MapHost(new Uri(path));
            EngineHost.BeginIO();
            return Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient();
                    return await client.GetByteArrayAsync(url);
                }
                finally
                {
                    EngineHost.EndIO();
                }
            });
        }
        catch (Exception e)
        {
            return Task.FromException<byte[]>(e);
        }
    }

    /// <summary>GAME_HOST_MAP "host=127.0.0.1:port;...": a request to a mapped host goes over http to the mapped address.</summary>
    private static string MapHost(Uri uri)
    {
        foreach (string entry in (Environment.GetEnvironmentVariable("GAME_HOST_MAP") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] pair = entry.Split('=', 2);
            if (pair.Length == 2 && string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                return "http://" + pair[1].Trim() + uri.PathAndQuery;
        }
        return uri.ToString();
    }
}

public class PuzzleController : MonoBehaviour
{
    private sealed class Piece
    {
        public GameObject gameObject;
        public Vector3 home;
        public bool placed;
    }

    private const float PixelsPerUnit = 100f;
    private readonly List<Piece> pieces = new List<Piece>();
    private List<Vector2> sides = new List<Vector2> { new Vector2(-1, 0) };
    internal Texture2D image, mask;
    /// <summary>Game time of the last piece placed (for GameController's hint).</summary>
    internal float lastPlacedTime;

    public bool centerDraggedPiece = true;
    public float dragOffsetZ;
    public float dragTiltSpeed;
    public float mobileDragOffsetY;

    internal void Build(Texture2D source, Texture2D pieceMask, int rows, int cols, List<Vector2> decomposeSides)
    {
        image = source;
        mask = pieceMask;
        sides = decomposeSides;
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                int x0 = c * source.width / cols, x1 = (c + 1) * source.width / cols;
                int y0 = r * source.height / rows, y1 = (r + 1) * source.height / rows;
                Texture2D part = source.Crop(x0, y0, x1 - x0, y1 - y0);
                var go = new GameObject("Piece " + r + "_" + c);
                go.transform.SetParent(transform, false);
                go.AddComponent<SpriteRenderer>().sprite = Sprite.Create(part, new Rect(0, 0, part.width, part.height), new Vector2(0.5f, 0.5f), PixelsPerUnit);
                var home = new Vector3(((x0 + x1) / 2f - source.width / 2f) / PixelsPerUnit, (source.height / 2f - (y0 + y1) / 2f) / PixelsPerUnit, 0);
                pieces.Add(new Piece { gameObject = go, home = home });
            }
        }
        Decompose();
    }

    /// <summary>Takes every piece out of the puzzle and lays them along the decomposition sides.</summary>
    internal void Decompose()
    {
        if (image == null) return;
        float halfW = image.width / PixelsPerUnit / 2f, halfH = image.height / PixelsPerUnit / 2f;
        int perSide = (pieces.Count + sides.Count - 1) / sides.Count;
        for (int i = 0; i < pieces.Count; i++)
        {
            Vector2 side = sides[i % sides.Count];
            float along = (i / sides.Count + 0.5f) / perSide * 2f - 1f;
            pieces[i].placed = false;
            pieces[i].gameObject.transform.localPosition = side.x != 0
                ? new Vector3(side.x * (halfW * 1.5f + 1f), along * halfH, 0)
                : new Vector3(along * halfW, side.y * (halfH * 1.5f + 1f), 0);
        }
    }

    internal int FirstUnplaced() => pieces.FindIndex(p => !p.placed);

    internal string PieceName(int index) => pieces[index].gameObject.name;

    /// <summary>Test-facing: the user drops piece `index` (row by row from the top left) at its place.</summary>
    public void PlacePiece(int index)
    {
        if (index < 0 || index >= pieces.Count) throw new ArgumentOutOfRangeException(nameof(index), "The puzzle has " + pieces.Count + " pieces.");
        pieces[index].placed = true;
        pieces[index].gameObject.transform.localPosition = pieces[index].home;
        lastPlacedTime = Time.time;
    }

    /// <summary>Test-facing: the user places every piece.</summary>
    public void PlaceAll()
    {
        for (int i = 0; i < pieces.Count; i++) PlacePiece(i);
    }

    public bool IsAssembled() => pieces.Count > 0 && pieces.All(p => p.placed);

    /// <summary>A picture of the image behind the pieces, sized to the puzzle when asked, a child of the puzzle when asked.</summary>
    public SpriteRenderer GenerateBackground(Texture2D image, bool adjustToPuzzle, bool setAsChild)
    {
        if (image == null) throw new ArgumentNullException(nameof(image));
        var go = new GameObject("Background");
        SpriteRenderer background = go.AddComponent<SpriteRenderer>();
        background.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f), PixelsPerUnit);
        if (setAsChild) go.transform.SetParent(transform, false);
        if (adjustToPuzzle && this.image != null)
            go.transform.localScale = new Vector3((float)this.image.width / image.width, (float)this.image.height / image.height, 1);
        go.transform.localPosition = new Vector3(0, 0, 0.1f);
        return background;
    }
}

/// <summary>Runs a puzzle: StartPuzzle begins it, ResetPuzzle takes all pieces out again; while it runs, a hint (the
/// next piece to place) is shown after HintDelay seconds without a piece placed, and ResetHimt takes it away.</summary>
public class GameController : MonoBehaviour
{
    internal const float HintDelay = 15f;
    internal bool playing;
    internal float startTime;
    internal int hintPiece = -1;

    public Camera gameCamera;
    public PuzzleController puzzle;

    public void StartPuzzle(PuzzleController puzzle)
    {
        this.puzzle = puzzle ?? throw new ArgumentNullException(nameof(puzzle));
        playing = true;
        startTime = Time.time;
        puzzle.lastPlacedTime = Time.time;
        hintPiece = -1;
    }

    public void ResetPuzzle()
    {
        if (puzzle == null) return;
        puzzle.Decompose();
        ResetHimt();
        startTime = Time.time;
        playing = true;
    }

    public void ResetHimt()
    {
        hintPiece = -1;
        if (puzzle != null) puzzle.lastPlacedTime = Time.time;
    }

    private void Update()
    {
        if (!playing || puzzle == null) return;
        if (puzzle.IsAssembled())
        {
            playing = false;
            hintPiece = -1;
            Debug.Log("Puzzle assembled in " + (Time.time - startTime).ToString("0.0") + " s");
        }
        else if (hintPiece < 0 && Time.time - puzzle.lastPlacedTime >= HintDelay)
        {
            hintPiece = puzzle.FirstUnplaced();
            Debug.Log("Puzzle hint: " + puzzle.PieceName(hintPiece));
        }
        else if (hintPiece >= 0 && Time.time - puzzle.lastPlacedTime < HintDelay)
        {
            hintPiece = -1;
        }
    }
}

/// <summary>The camera rig of the puzzle scene; the game only turns it on and off.</summary>
public class CameraController : MonoBehaviour { }
