using System.Collections.Generic;

namespace GarviNex;

/// <summary>
/// Fuzzy matcher for the key-binding filter box: a registered word is also found when the search
/// text swaps two neighbouring letters or leaves out spaces.
/// </summary>
public class SpellChecker
{
    private Dictionary<string, List<string>> words = new();

    public void AddWord(string word)
    {
        words[word] = misspell(word);
    }

    /// <summary>
    /// Lower-case spellings of the word: as written, without spaces, and with each pair of
    /// neighbouring letters swapped.
    /// </summary>
    public IEnumerable<string> GetMisspellings(string item)
    {
        return words.TryGetValue(item, out var list) ? list : misspell(item);
    }

    private static List<string> misspell(string word)
    {
        string lower = word.ToLower();
        var result = new List<string> { lower, lower.Replace(" ", "") };
        for (int i = 0; i < lower.Length - 1; i++)
        {
            char[] chars = lower.ToCharArray();
            (chars[i], chars[i + 1]) = (chars[i + 1], chars[i]);
            result.Add(new string(chars));
        }
        return result;
    }
}
