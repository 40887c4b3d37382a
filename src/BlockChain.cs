namespace StmParser_implementation______
{
  using StmParser;
  using System.Collections.Generic;

  /// <summary>
  /// Что вызывающему делать со ссылкой next блока после оптимизации цепочки
  /// </summary>
  public enum OutputState { OS_Good, OS_Mergable, OS_NotVisit, OS_Recall }

  public static class StmParser_implementation______
  {
    /// <summary>
    /// Оптимизирует операторы блока и безымянных блоков после его вызовов (они не в Script.Blocks) и заново запечатывает последние.
    /// В stms остаются операторы самого блока; blocks и starts получают блоки цепочки и начало их операторов в stms.
    /// После вызова типы переменных неизвестны, поэтому каждый блок оптимизируется с пустыми множествами имён.
    /// </summary>
    /// <param name="cont">К блоку не ведёт ничего, кроме начала выполнения</param>
    /// <returns>OS_Recall, если выполнение продолжается в next блока, иначе OS_Good</returns>
    public static OutputState GetBlockChain(StmBlock bl, List<StmBlock> blocks, List<StmBase> stms, List<int> starts, bool cont)
    {
      for (var curr = bl; curr != null && !blocks.Contains(curr) && (curr == bl || curr.Label == ""); curr = curr.next)
      {
        blocks.Add(curr);
        starts.Add(stms.Count);
        var so = new StatementOptimizer(new HashSet<string>(), new HashSet<string>());
        foreach (var s in curr.Statements)
        {
          var ns = so.OptimizeStatement(s);
          if (ns != null)
            stms.Add(ns);
        }
      }
      starts.Add(stms.Count);
      for (int i = blocks.Count - 1; i > 0; i--)
      {
        blocks[i].Statements = stms.GetRange(starts[i], starts[i + 1] - starts[i]);
        blocks[i].Seal();
      }
      stms.RemoveRange(starts[1], stms.Count - starts[1]);
      return bl.next != null ? OutputState.OS_Recall : OutputState.OS_Good;
    }
  }
}
