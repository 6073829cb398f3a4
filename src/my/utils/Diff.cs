using System;

namespace my.utils
{
  /// <summary>
  /// Line diff of two texts: a longest common subsequence over the lines, reported as runs of
  /// changed lines.
  /// </summary>
  public class Diff
  {
    /// <summary>
    /// One run of lines deleted from A and inserted in B. Lines are counted from zero, split at
    /// "\n".
    /// </summary>
    public struct Item
    {
      public int StartA;
      public int StartB;
      public int deletedA;
      public int insertedB;
    }

    /// <summary>
    /// Compares the lines after trimming them, dropping their white space or ignoring their case,
    /// as the flags say. The runs come in order.
    /// </summary>
    public static Item[] DiffText(string textA, string textB, bool trimSpace, bool ignoreSpace, bool ignoreCase)
    {
      System.Collections.Hashtable codes = new System.Collections.Hashtable();
      DiffData a = new DiffData(DiffCodes(textA, codes, trimSpace, ignoreSpace, ignoreCase));
      DiffData b = new DiffData(DiffCodes(textB, codes, trimSpace, ignoreSpace, ignoreCase));
      Lcs(a, b);
      return CreateDiffs(a, b);
    }

    /// <summary>
    /// Gives each distinct line one number, shared by both texts.
    /// </summary>
    private static int[] DiffCodes(string text, System.Collections.Hashtable codes, bool trimSpace, bool ignoreSpace, bool ignoreCase)
    {
      string[] lines = text.Split('\n');
      int[] result = new int[lines.Length];
      for (int i = 0; i < lines.Length; i++)
      {
        string s = lines[i];
        if (trimSpace)
          s = s.Trim();
        if (ignoreSpace)
          s = System.Text.RegularExpressions.Regex.Replace(s, "\\s+", "");
        if (ignoreCase)
          s = s.ToLower();
        if (!codes.ContainsKey(s))
          codes[s] = codes.Count;
        result[i] = (int)codes[s];
      }
      return result;
    }

    /// <summary>
    /// Marks as modified every line that is not in a longest common subsequence of the two.
    /// </summary>
    private static void Lcs(DiffData a, DiffData b)
    {
      // len[x, y] is the length of the longest common subsequence of a from x and b from y.
      int[,] len = new int[a.Length + 1, b.Length + 1];
      for (int x = a.Length - 1; x >= 0; x--)
        for (int y = b.Length - 1; y >= 0; y--)
          len[x, y] = a.data[x] == b.data[y] ? len[x + 1, y + 1] + 1 : Math.Max(len[x + 1, y], len[x, y + 1]);

      int i = 0, j = 0;
      while (i < a.Length || j < b.Length)
      {
        if (i < a.Length && j < b.Length && a.data[i] == b.data[j])
        {
          i++;
          j++;
        }
        else if (j == b.Length || (i < a.Length && len[i + 1, j] >= len[i, j + 1]))
          a.modified[i++] = true;
        else
          b.modified[j++] = true;
      }
    }

    private static Item[] CreateDiffs(DiffData a, DiffData b)
    {
      System.Collections.ArrayList items = new System.Collections.ArrayList();
      int lineA = 0, lineB = 0;
      while (lineA < a.Length || lineB < b.Length)
      {
        if (a.modified[lineA] || b.modified[lineB])
        {
          Item it = new Item();
          it.StartA = lineA;
          it.StartB = lineB;
          // modified is false one past the end, so these stop there.
          while (a.modified[lineA])
            lineA++;
          while (b.modified[lineB])
            lineB++;
          it.deletedA = lineA - it.StartA;
          it.insertedB = lineB - it.StartB;
          items.Add(it);
        }
        else
        {
          lineA++;
          lineB++;
        }
      }
      return (Item[])items.ToArray(typeof(Item));
    }
  }
}
