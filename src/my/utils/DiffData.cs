/*
 * Holds one side's line codes for the diff, with one modified flag per line plus two extra slots.
 */
namespace my.utils
{
  internal class DiffData
  {
    internal int    Length;
    internal int[]  data;
    internal bool[] modified;
    internal DiffData(int[] initData)
    {
      data = initData;
      Length = initData.Length;
      modified = new bool[Length + 2];
    }
  }
}
