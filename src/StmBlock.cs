/*
 * Holds a block of statements plus a link to the next block; an unlabeled successor continues the
 * same code, and a labeled one is a separate jump target. Enumeration, file-reference collection
 * and text output walk this chain until they reach a labeled block or the end. Save writes
 * unlabeled successors inline and labeled ones by index, Load mirrors that, and Seal turns this
 * block's statements into one Execute delegate.
 */
namespace StmParser
{
  using PABCSystem_implementation______;
  using StmParser;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Text;

  public sealed class StmBlock
  {
    public bool StartPos;
    public List<StmBase> Statements;
    public StmBlock next;
    public Action<ExecutingContext> Execute;
    public string fname;
    public string Label;
    public Script ParentScript;

    public void Reset()
    {
      StartPos = false;
      Statements = new List<StmBase>();
      // Existing values are kept and only null becomes "", because an empty Label marks a block as
      // a continuation.
      if (string.IsNullOrEmpty(fname)) fname = "";
      if (string.IsNullOrEmpty(Label)) Label = "";
    }
    public IEnumerable<StmBlockRef> GetAllFRefs()
    {
      var bl = this;

      do
      {
        foreach (var s in bl.Statements)
          if (s is IFileRefStm fr)
            foreach (var r in fr.GetRefs())
              yield return r;
      } while ((bl = bl.next) != null && bl.Label == "");
    }

    public StmBlockRef CreateRef(StmBase stm) => new StaticStmBlockRef(this);

    public void RemoveStm(StmBase stm) => Statements.Remove(stm);

    public void AddStm(StmBase stm)
    {
      Statements.Add(stm);
      stm.Block = this;
      stm.ParentScript = ParentScript;
    }

    public IEnumerable<StmBase> EnumrNextStms()
    {
      StmBlock curr = this;
      do
        foreach (var s in curr.Statements)
          yield return s;
      while ((curr = curr.next) != null && curr.Label == "");
      yield break;

    }
    /// <summary>
    /// Covers only this block's own statements, in order, not the blocks reached through next; with
    /// no statements Execute becomes null.
    /// </summary>
    public void Seal() => Execute = Delegate.Combine(Statements.SelectMany(GetStmCalcs).Cast<Delegate>().ToArray()) as Action<ExecutingContext>;

    public StmBlock(Script scr)
    {
      Reset();
      this.ParentScript = scr;
    }
    public void Save(BinaryWriter bw)
    {
      bw.Write(StartPos);

      bw.Write(Statements.Count);
      foreach (var s in Statements)
        s.Save(bw);

      // Encodes the next block as -1 for none, -2 followed by the inline body of an unlabeled
      // successor, or else the labeled block's index in ParentScript.Blocks.
      if (next == null)
        bw.Write(-1);
      else if (next.Label == "")
      {
        bw.Write(-2);
        next.Save(bw);
      }
      else
        next.SaveId(bw);
    }
    public void SaveId(BinaryWriter bw)
    {
      bw.Write(ParentScript.Blocks.Values.Numerate(0).First(MatchesThisBlock).Item1);
    }

    public void Load(BinaryReader br, StmBlock[] sbs)
    {
      StartPos = br.ReadBoolean();
      // OR-ed in, so any loaded block with StartPos marks the script's start as defined and a
      // later block cannot clear it.
      ParentScript.start_pos_def |= StartPos;

      var count = br.ReadInt32();
      Statements = new List<StmBase>(count);
      for (int i = 0; i < count; i++)
      {
        var s = StmBase.Load(br, sbs);

        s.Block = this;
        s.ParentScript = ParentScript;

        Statements.Add(s);
      }

      switch (br.ReadInt32())
      {
        case -1:
          break;
        case -2:
          // The inline successor is created fresh and inherits this block's file name.
          next = new StmBlock(ParentScript);
          next.fname = fname;
          next.Load(br, sbs);
          break;
        // -1 and -2 match first, so only other values reach this check; -3 or an index equal to
        // sbs.Length throws.
        case int a:
          if (a < 0 || a >= sbs.Length)
            throw new InvalidStmBlIdException(a, sbs.Length);
          next = sbs[a];
          break;
      }

      Seal();
    }

    public string GetBodyString()
    {
      string res = "";
      res = (StartPos ? "!StartPos //Const\n" : "") + Statements.JoinIntoString("\n");

      return res;
    }

    public override string ToString()
    {
      string res = "";
      StmBase last;

      var curr = this;
      StringBuilder sb = new StringBuilder();
      do
      {
        sb.Append(curr.GetBodyString());
        sb.Append("\n");

        last = curr.Statements.LastOrDefault();

        curr = curr.next;
        if (curr is null)
          break;
      } while (curr.Label == "");
      // last is the final statement of the last block printed; a terminator is added unless it is
      // a non-call context jump, so an empty final block also gets one.
      if (last is ICallOper || !(last is IContextJumpOper))
        if (curr is null)
          sb.Append("Return //Const");
        else
        {
          sb.Append($"Jump \"{Script.GetRelativePath(ParentScript.main_path, curr.fname + curr.Label)}\" //Const");
        }

      res = sb.ToString();
      return res;
    }

    protected internal StmBlock() => Reset();

    protected internal IEnumerable<Action<ExecutingContext>> GetStmCalcs(StmBase a) => a.GetCalc();

    protected internal bool MatchesThisBlock(Tuple<int, StmBlock> a) => a.Item2 == this;
  }

}
