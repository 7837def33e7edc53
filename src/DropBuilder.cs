/*
 * Builds a data set of four-character groups. Next draws four distinct random characters from the
 * shopdex that are not already an accepted set. Populate drops ten physics copies of each at the
 * spawn point and shows their portraits in four slots. The user then accepts, rejects or re-rolls
 * single slots through buttons or keys. Accepted sets are appended to a text file, which Start
 * reloads so earlier sets are not offered again and the status shows coverage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// If you're looking for this script, it's not part of the actual game runtime.
/// This is only used for creating data sets.
/// </summary>
public class DropBuilder : MonoBehaviour, BasicButton.IClickHandler
{
    /// <summary>
    /// The constructor sorts members by name, so sets with the same members compare and hash alike
    /// whatever the draw order. Assigning Characters directly keeps the given order instead.
    /// </summary>
    public struct DropSet
    {
        public Character[] Characters;

        public DropSet(Character[] characters)
        {
            Characters = characters.OrderBy(x => x.name).ToArray();
        }

        /// <summary>
        /// Combines the length with each name's hash: starting at 23, each step computes hash * 31
        /// + value, so four characters first give 23 * 31 + 4 = 717 before the names are folded in.
        /// </summary>
        public override int GetHashCode()
        {
            if (Characters == null)
                return 0;

            var hash = StartHash();
            AccumulateHash(ref hash, Characters.Length);
            for (var i = 0; i < Characters.Length; i++)
            {
                AccumulateHash(ref hash, Characters[i].name.GetHashCode());
            }

            return hash;
        }

        public override string ToString()
        {
            return string.Join(",", Characters.Select(x => x.name).ToArray());
        }
    }
    
    /// <summary>
    /// Compare puts a set without characters first (0.CompareTo(1) is -1), then shorter arrays,
    /// then compares names slot by slot. Equals instead compares the Character elements in order,
    /// so an unsorted and a sorted array with the same members are unequal.
    /// </summary>
    public class DropSetComparer : IComparer<DropSet>, IEqualityComparer<DropSet>
    {
        int IComparer<DropSet>.Compare(DropSet a, DropSet b)
        {
            if (a.Characters == null && b.Characters == null)
                return 0;
            if (a.Characters == null && b.Characters != null)
                return 0.CompareTo(1);
            if (a.Characters != null && b.Characters == null)
                return 1.CompareTo(0);

            var lengthComparison = a.Characters.Length.CompareTo(b.Characters.Length);
            if (lengthComparison != 0)
                return lengthComparison;

            for (var i = 0; i < a.Characters.Length; i++)
            {
                var aCharacter = a.Characters[i];
                var bCharacter = b.Characters[i];
                var result = aCharacter.name.CompareTo(bCharacter.name);
                if (result != 0)
                    return result;
            }

            return 0;
        }
        
        bool IEqualityComparer<DropSet>.Equals(DropSet x, DropSet y)
        {
            if (x.Characters == null && y.Characters == null)
                return true;
            if (x.Characters == null != (y.Characters == null))
                return false;

            return x.Characters.SequenceEqual(y.Characters);
        }
        
        int IEqualityComparer<DropSet>.GetHashCode(DropSet obj)
        {
            return obj.GetHashCode();
        }
    }
    
    // Because structs are stupid
    private static readonly DropSetComparer SharedDropSetComparer = new DropSetComparer();
    
    [SerializeField] private Shopdex shopdex;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private TextMeshProUGUI status;
    [SerializeField] private BasicButton acceptButton;
    [SerializeField] private BasicButton rejectButton;
    [SerializeField] private BasicButton[] slotButtons;
    [SerializeField] private Image[] slotImages;

    /// <summary>
    /// The status label's starting text, reused as the format string with argument 0 as the
    /// accepted set count and argument 1 as the percentage of characters used.
    /// </summary>
    private string statusFormat;
    /// <summary>
    /// The set on screen; after a Swap its order follows the slots rather than the names.
    /// </summary>
    private DropSet current;
    private readonly HashSet<DropSet> dropSets = new HashSet<DropSet>(SharedDropSetComparer);
    private readonly HashSet<Character> charactersUsed = new HashSet<Character>();

    bool BasicButton.IClickHandler.OnClicked(BasicButton source)
    {
        if (source == rejectButton)
        {
            Reject();
            return true;
        }
        if (source == acceptButton)
        {
            Accept();
            return true;
        }

        // Slot buttons are checked for indices 0 to 3, so at least four of them are required.
        for (int i = 0; i < 4; i++)
        {
            if (source == slotButtons[i])
            {
                Swap(i);
                return true;
            }
        }

        return false;
    }
    
    public static int StartHash()
    {
        return 23;
    }

    public static void AccumulateHash(ref int hash, int val)
    {
        hash = hash * 31 + val;
    }

    public string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "DropBuilder.txt"); }
    }

    public void Start()
    {
        Debug.LogFormat(this, "Saving to {0}", FilePath);
        
        statusFormat = status.text;

        if (File.Exists(FilePath))
        {
            // Each line is a comma-separated name list; unknown names become null, and lines that
            // hold one or are not exactly four distinct entries are dropped.
            var loadedDropSets = File.ReadAllLines(FilePath)
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrEmpty(x))
                .Select(x => x.Split(',').Select(y => y.Trim()).Where(y => !string.IsNullOrEmpty(y)))
                .Select(x => x.Select(y => shopdex.Characters.FirstOrDefault(z => z.name == y)))
                .Where(x => x.Count() == 4)
                .Where(x => !x.Contains(null))
                .Where(x => x.SequenceEqual(x.Distinct()))
                .Select(x => new DropSet(x.ToArray()))
                .ToList();
            
            // Loaded sets are registered like accepted ones, so Next and Swap skip them and the
            // status counts them.
            foreach (var dropSet in loadedDropSets)
            {
                dropSets.Add(dropSet);
                foreach (var character in dropSet.Characters)
                {
                    charactersUsed.Add(character);
                }
                
                Debug.LogFormat(this, "Loaded {0}", dropSet);
            }
        }
        
        UpdateStatus();
        
        Next();
    }

    protected void Update()
    {
        if (Input.GetKeyDown(KeyCode.Q))
            Reject();
        if (Input.GetKeyDown(KeyCode.W))
            Accept();
        // KeyCode.Alpha1 + i reaches keys 1 to 4 because the digit key codes are consecutive.
        for (var i = 0; i < 4; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
                Swap(i);
        }
    }

    public void Reject()
    {
        Debug.LogFormat(this, "Skipping {0}", current);
        
        Next();
    }
    
    public void Accept()
    {
        Debug.LogFormat(this, "Saving {0}", current);
        
        Save();
        Next();
    }

    public void Swap(int i)
    {
        Debug.LogFormat(this, "Swapping {0}", i);

        // Candidates exclude every character already in the set, so a swap never duplicates a
        // member, including the one being replaced.
        var available = shopdex.Characters.Where(x => !current.Characters.Contains(x)).ToArray();
        var characters = current.Characters.ToArray();

        // Re-rolls the slot until the sorted form of the set is not already accepted. current
        // keeps the unsorted slot order so the other portraits stay in place.
        do
        {
            characters[i] = available[UnityEngine.Random.Range(0, available.Length)];
            current = new DropSet
            {
                Characters = characters
            };
        } while (dropSets.Contains(new DropSet(characters)));

        Populate();
    }

    private void Next()
    {
        // Draws without replacement by removing each pick from the pool, so the four picks are
        // distinct; the shopdex needs at least four characters. The draw repeats while the set has
        // already been accepted.
        do
        {
            var available = new List<Character>(shopdex.Characters);
            var characters = new Character[4];
            for (var i = 0; i < characters.Length; i++)
            {
                var index = UnityEngine.Random.Range(0, available.Count);
                characters[i] = available[index];
                available.RemoveAt(index);
            }

            current = new DropSet(characters);
        } while (dropSets.Contains(current));
        
        Populate();
    }

    private void Populate()
    {
        Debug.LogFormat(this, "Presenting {0}", current);
        
        // Every Rigidbody2D in the scene is destroyed first, which clears the previous set's drop.
        foreach (var body in FindObjectsOfType<Rigidbody2D>())
        {
            Destroy(body.gameObject);
        }

        // Ten rounds of four characters spawn forty bodies, each placed within one unit of the
        // spawn point.
        for (var j = 0; j < 10; j++)
        {
            foreach (var character in current.Characters)
            {
                // 1. Root: Where the spawn point is.
                var instance = new GameObject();
                instance.transform.localScale = Vector3.one * 0.162f;
                instance.transform.position = spawnPoint.position + (Vector3)UnityEngine.Random.insideUnitCircle;

                // 2. Model.
                var doll = Instantiate(character.LoadDoll());
                var model = doll.gameObject;
                // Parenting keeps the model's local transform, so the doll takes on the root's
                // 0.162 scale.
                model.transform.SetParent(instance.transform, false);

                // 3. Collider.
                foreach (var circle in character.Colliders)
                {
                    // All colliders sit on the root, so the Rigidbody2D added afterwards moves
                    // them together.
                    var collider = instance.AddComponent<CircleCollider2D>();
                    collider.offset = circle.Center;
                    collider.radius = circle.Radius;
                }

                instance.AddComponent<Rigidbody2D>();
            }
        }

        // Finally, set up our slot images.
        for (var j = 0; j < 4; j++)
        {
            var character = current.Characters[j];
            slotImages[j].sprite = character.LoadRegularPortrait();
        }
    }

    private void Save()
    {
        // Sorting again makes the saved line and the set key independent of slot order after
        // swaps.
        var dropSet = new DropSet(current.Characters);
        dropSets.Add(dropSet);

        // Each save starts with a line break, so a new file begins with an empty line, which
        // loading skips.
        File.AppendAllText(FilePath, "\r\n" + dropSet);

        foreach (var character in dropSet.Characters)
        {
            charactersUsed.Add(character);
        }

        UpdateStatus();
    }

    private void UpdateStatus()
    {
        // Coverage is rounded to a whole percent: 30 of 120 characters used shows 25.
        status.text = string.Format(statusFormat, dropSets.Count, Mathf.RoundToInt((float)charactersUsed.Count / shopdex.Characters.Length * 100));
    }
}
