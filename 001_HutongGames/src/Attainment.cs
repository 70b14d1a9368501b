/*
 * Keeps the player's puzzle progress in PlayerPrefs. Save works out the puzzle to resume at and
 * the highest unlocked count from GameController's current puzzle and writes both, and Load reads
 * them back into fields exposed through read-only properties. The properties log a warning when
 * read before Load has run, but still return whatever the fields hold. Clear and UnlockAllPuzzles
 * act on the stored prefs directly and leave a loaded instance untouched, so Load must run again
 * to see their effect.
 */
using UnityEngine;

public class Attainment
{
    // Prefs keys
    private static readonly string kKeyPuzzleIndex = "puzzleIndex";
    private static readonly string kKeyNumPuzzlesUnlocked = "numPuzzlesUnlocked";
    private static readonly string kKeyIsFirstPlaythrough = "isFirstPlaythrough";

    // Role data
    private bool _isLoaded = false;
    private int _currentPuzzleIndex;
    private int _numPuzzlesUnlocked;
    /// <summary>
    /// Starts true so an instance that has never loaded reports a first playthrough.
    /// </summary>
    private bool _isFirstPlaythrough = true;

    /// <summary>
    /// The resume index is the puzzle after the current one, adjusted by PuzzleCount: with 10
    /// puzzles, index 9 gives 10, which wraps to 0; index 7 gives 8, which is pulled back to 7;
    /// index 5 stores 6 unchanged.
    /// </summary>
    public void Save()
    {
        _numPuzzlesUnlocked = Mathf.Max(GameController.Instance.PuzzleIndex + 1, _numPuzzlesUnlocked); // Don't lose the "unlocked puzzles" when replaying a puzzle.
        _currentPuzzleIndex = GameController.Instance.PuzzleIndex + 1;

        int PuzzleCount = LevelController.GetPuzzleCount();

        if (_currentPuzzleIndex >= PuzzleCount) // Wrap to first puzzle if we've reached the end of the game
            _currentPuzzleIndex = 0;
        else if (_currentPuzzleIndex > PuzzleCount - 3) // Hack to always drop us back to the last 3 puzzles
            _currentPuzzleIndex = PuzzleCount - 3;

        // Any save marks the playthrough as no longer first, so a later Load reads the stored
        // puzzle index.
        PlayerPrefsX.SetBool(kKeyIsFirstPlaythrough, false);

        PlayerPrefs.SetInt(kKeyPuzzleIndex, _currentPuzzleIndex);
        PlayerPrefs.SetInt(kKeyNumPuzzlesUnlocked, _numPuzzlesUnlocked);
        PlayerPrefs.Save();
    }

    public void Load()
    {
        // A missing flag key counts as a first playthrough, so the stored index is ignored and
        // _currentPuzzleIndex keeps its current value, 0 on a fresh instance.
        _isFirstPlaythrough = PlayerPrefsX.GetBool(kKeyIsFirstPlaythrough, true);
        // GetInt returns 0 for a missing key, so an empty prefs store yields zero unlocked
        // puzzles.
        _numPuzzlesUnlocked = PlayerPrefs.GetInt(kKeyNumPuzzlesUnlocked);

        if (!_isFirstPlaythrough)
        {
            _currentPuzzleIndex = PlayerPrefs.GetInt(kKeyPuzzleIndex);
        }

        _isLoaded = true;
    }

    public static void Clear()
    {
        // DeleteAll wipes every PlayerPrefs key, not only the three used here.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    public static void UnlockAllPuzzles()
    {
        PlayerPrefs.SetInt(kKeyNumPuzzlesUnlocked, 27);
        PlayerPrefs.Save();
    }

    public bool IsLoaded
    {
        get
        {
            return _isLoaded;
        }
    }

    public bool IsFirstPlaythrough
    {
        get
        {
            _IsLoadedSanityCheck();
            return _isFirstPlaythrough;
        }
    }

    public int CurrentPuzzleIndex
    {
        get 
        {
            _IsLoadedSanityCheck();
            return _currentPuzzleIndex;
        }
    }

    public int NumPuzzlesUnlocked
    {
        get 
        {
            _IsLoadedSanityCheck();
            return _numPuzzlesUnlocked;
        }
    }

    private void _IsLoadedSanityCheck()
    {
        if (!IsLoaded)
        {
            Debug.LogWarning("Attainment has not been loaded!");
        }
    }

    class PlayerPrefsX
    {
        public static void SetBool(string name, bool value)
        {
            PlayerPrefs.SetInt(name, value ? 1 : 0);
        }
        public static bool GetBool(string name)
        {
            // Only a stored 1 reads as true; any other value, including the 0 returned for a
            // missing key, reads as false.
            return PlayerPrefs.GetInt(name) == 1 ? true : false;
        }
        public static bool GetBool(string name, bool defaultValue)
        {
            // HasKey decides whether the default applies, so a stored 0 returns false rather than
            // the default.
            if (PlayerPrefs.HasKey(name))
            {
                return GetBool(name);
            }

            return defaultValue;
        }
    }
}
