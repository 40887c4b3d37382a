/*
 * Loads scripts made of labelled statement blocks from text files or from a precompiled binary
 * form, optimizes them, runs them from an entry label and writes them back in binary form.
 * ReadFile turns lines into StmBlock objects keyed by full file path plus label, and links them
 * through next where control falls through. Optimize then rewrites those blocks in repeated
 * passes. Save and Load share one binary layout and must be changed together. The public
 * constructor reads the start file and then optimizes, and Execute finds its entry under the same
 * keys that ReadFile built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using ExprParser;
using PABCSystem;
using PABCSystem_implementation______;
using ExprParser_implementation______;

namespace StmParser
{
	public sealed class Script : IScript
	{
		/// <summary>
		/// Full path of the start file, optionally followed by "#label". Execute() with no argument
		/// uses it as the entry point, and Save stores its file name as the start entry.
		/// </summary>
		public string read_start_lbl_name;
		/// <summary>
		/// Directory of the start file, without a trailing separator. Save and ToString express
		/// file paths relative to it.
		/// </summary>
		internal string main_path;
		/// <summary>
		/// When true, Execute refuses an entry block without StartPos, and Optimize may walk only
		/// from StartPos blocks and drop the blocks it does not reach.
		/// </summary>
		public bool start_pos_def;
		public SuppressedIOData SupprIO;
		public OutputSink Output;
		public SuspendedCallback susp_called;
		public StopCallback stoped;
		public Action<string, string> ScriptRead;

		/// <summary>
		/// Each key is a full file path plus a label that starts with '#'. A file's opening block
		/// uses the bare "#", for example "/s/a.txt#" and "/s/a.txt#loop".
		/// </summary>
		public Dictionary<string, StmBlock> Blocks;
		/// <summary>
		/// Holds paths already read, without their "#label" part, so each file is parsed once.
		/// Optimize sets it to null when every reference is static, and Save then skips its
		/// file-resolving loop.
		/// </summary>
		public HashSet<string> LoadedFiles;

		public static char[] Delimiters1;
		public static char[] Delimiters2;
		public static char[] Delimiters3;
		public static char[] Delimiters4;
		public static char[] Delimiters5;
		public static char[] Delimiters6;
		public static char[] Delimiters7;
		public static char[] Delimiters8;
		public static char[] Delimiters9;

		protected internal Script()
		{
			Initialize();
		}
		/// <summary>
		/// Keeps a non-empty start name and path, but always replaces the block table and the file
		/// set, so calling it again discards any loaded blocks.
		/// </summary>
		public void Initialize()
		{
			if (string.IsNullOrEmpty(read_start_lbl_name)) read_start_lbl_name = "";
			if (string.IsNullOrEmpty(main_path)) main_path = "";
			start_pos_def = false;
			LoadedFiles = new HashSet<string>();
			Blocks = new Dictionary<string, StmBlock>();
		}

		internal static NumberFormatInfo NumberFormat = new NumberFormatInfo();

		/// <summary>
		/// Returns true only when the file was not read before. A label line closes the current
		/// block and opens a new one, and a call statement closes the block and opens an unlabelled
		/// one. After a context jump, statements are skipped until the next label, and that label's
		/// block is not linked as next.
		/// </summary>
		internal bool ReadFile(object context, string lbl)
		{
			var res = false;
			// Only the file part counts, so "a.txt#lbl" and "a.txt" are the same file.
			lbl = lbl.Split('#')[0];
			if (LoadedFiles.Add(lbl))
			{
				res = true;
				FileInfo fi = new FileInfo(lbl);
				if (!fi.Exists) throw new RefFileNotFound(context, fi.FullName);
				var full_fname = fi.FullName;
				var fs = fi.OpenRead();
				var sr = new StreamReader(fs);
				string pre_comp_marker = "!PreComp=";
				char[] buf = new char[pre_comp_marker.Length];
				sr.ReadBlock(buf, 0, buf.Length);
				if (new string(buf) == pre_comp_marker)
				{
					// The StreamReader reads ahead into a buffer, so the stream must be set back
					// to just after the marker before the binary reader starts.
					fs.Position = buf.Length;
					using var br = new BinaryReader(fs);
					Load(full_fname, br);
				}
				else
				{
					// Rewinds and uses a fresh reader, because the first reader has already
					// consumed its buffer.
					fs.Position = 0;
					sr = new StreamReader(fs);
					var f = sr.ReadToEnd().Remove(new string[] { "\r" }).Split(new char[] { '\n' });
					sr.Close();
					var main_source_block = new StmBlock(this);
					// The bare "#" label lets a plain file path, extended by Execute, find this
					// block.
					main_source_block.Label = "#";
					main_source_block.fname = full_fname;
					var add = false;
					foreach (var s in f)
						if (s != "")
						{
							// Only the first space-separated token decides whether the line is a
							// label.
							var sn = s.SmartSplit(" ", 2)[0];
							if (sn.StartsWith("#"))
							{
								// A block is added to Blocks when it closes, not when it opens.
								// Unlabelled blocks created after calls are reached only through
								// next.
								if (main_source_block.Label != "") Blocks.Add(main_source_block.fname + main_source_block.Label, main_source_block);
								if (add)
								{
									main_source_block.Seal();
									main_source_block = new StmBlock(this);
									add = false;
								}
								else
								{
									main_source_block.Seal();
									main_source_block.next = new StmBlock(this);
									main_source_block = main_source_block.next;
								}
								main_source_block.Label = sn;
								main_source_block.fname = full_fname;
								// The same label used earlier in this file was already added when
								// its block closed, so a repeat throws here.
								if (Blocks.ContainsKey(main_source_block.fname + main_source_block.Label))
									throw new DuplicateLabelNameException(context, sn);
							}
							else if (sn != "" && !add)
							{
								// The first token and the whole split line are passed on. A null
								// result adds nothing.
								var new_stm = StmBase.FromString(main_source_block, sn, s.SmartSplit(" ", -1));
								if (new_stm == null) continue;
								main_source_block.Statements.Add(new_stm);
								// A call ends its block, so the statements after it go into a new
								// block linked as next.
								if (new_stm is ICallOper)
								{
									if (main_source_block.Label != "") Blocks.Add(main_source_block.fname + main_source_block.Label, main_source_block);
									main_source_block.Seal();
									main_source_block.next = new StmBlock(this);
									main_source_block = main_source_block.next;
									main_source_block.Label = "";
									main_source_block.fname = full_fname;
								}
								else if (new_stm is IContextJumpOper)
									add = true;
							}
						}
					main_source_block.Seal();
					if (main_source_block.Label != "") Blocks.Add(main_source_block.fname + main_source_block.Label, main_source_block);
				}
			}
			return res;
		}

		/// <summary>
		/// Each leading "../" (with the platform separator) removes one directory from p1 and three
		/// characters from p2. For example, "/a/b" with "../c.txt" gives "/a/c.txt".
		/// </summary>
		internal static string CombinePaths(string p1, string p2)
		{
			string res = "";
			while (p2.StartsWith(".." + Path.DirectorySeparatorChar))
			{
				p1 = System.IO.Path.GetDirectoryName(p1);
				p2 = p2.Remove(0, 3);
			}
			res = System.IO.Path.Combine(p1, p2);
			return res;
		}
		/// <summary>
		/// Counts the leading segments the two paths share, then steps up once for each remaining
		/// segment of p1 (treated as a directory) and appends the rest of p2. For example, "/a/b"
		/// and "/a/c/d.txt" share 2 segments and give "../c/d.txt".
		/// </summary>
		internal static string GetRelativePath(string p1, string p2)
		{
			string res = "";
			var sb = new StringBuilder();
			var v1 = p1.Split(Path.DirectorySeparatorChar);
			var v2 = p2.Split(Path.DirectorySeparatorChar);
			var i = v1.ZipTuple(v2)
				.TakeWhile(t => t.Item1 == t.Item2)
				.Count();
			for (int k = 1; k <= v1.Length - i; k++)
				sb.Append(".." + Path.DirectorySeparatorChar);
			foreach (var s in v2.Skip(i))
			{
				sb.Append(s);
				sb.Append(Path.DirectorySeparatorChar);
			}
			// Removes the separator appended after the last segment.
			sb.Length--;
			res = sb.ToString();
			return res;
		}
		protected internal string MainPath { get => main_path; set => main_path = value; }

		public string MainFilePath { get => main_path; set => main_path = value; }

		public Script(string fname, ExecParams ep)
		{
			Initialize();
			if (ep.SupprIO) SupprIO = new SuppressedIOData();
			read_start_lbl_name = System.IO.Path.GetFullPath(fname);
			if (read_start_lbl_name.Contains("#"))
			{
				main_path = read_start_lbl_name.Remove(read_start_lbl_name.IndexOf('#'));
			}
			else main_path = read_start_lbl_name;
			// Cuts off the file name and keeps its directory.
			main_path = main_path.Remove(main_path.LastIndexOf(Path.DirectorySeparatorChar));
			ReadFile(null, read_start_lbl_name);
			Optimize();
		}

		/// <summary>
		/// Repeats passes until TryOpt stays false. Each pass rewrites blocks through
		/// GetBlockChain, may prune unreached blocks, then substitutes or moves the expression
		/// assignments inside each block. A pass also repeats when the set of dynamic references
		/// differs from the previous pass.
		/// </summary>
		public void Optimize()
		{
			bool optIndependentOfGlobalState = true;
			bool optIndependentOfLocalState = true;
			bool optIndependentOfFilesMerge = false;
			bool TryOpt;
			List<StmBlockRef> dyn_refs = new List<StmBlockRef>();
			do
			{
				var visited = new HashSet<StmBlock>();
				// With start positions and only static references, the walk begins at StartPos
				// blocks and follows references from them. Otherwise every block is processed.
				var to_do = new HashSet<StmBlock>(start_pos_def && optIndependentOfGlobalState == true
					&& Blocks.Values.SelectMany(sb => sb.GetAllFRefs()).All(r => r is StaticStmBlockRef)
					? Blocks.Values.Where(sb => sb.StartPos) : Blocks.Values);
				var curr_start_pos_def = start_pos_def;

				var new_dyn_refs = to_do.SelectMany(sb => sb.GetAllFRefs()).Where(r => r is DynamicStmBlockRef).ToList();
				TryOpt = new_dyn_refs.Count != 0 && (!new_dyn_refs.SequenceEqual(dyn_refs));
				dyn_refs = new_dyn_refs;

				// Without dynamic references, contblocks keeps the queued blocks that no other
				// queued block references or falls into. GetBlockChain is told whether bl is one
				// of them.
				var contblocks = new List<StmBlock>();
				if (dyn_refs.Count == 0)
				{
					contblocks.AddRange(to_do);
					foreach (var cb in to_do)
					{
						foreach (var cb_ref in cb.GetAllFRefs())
							contblocks.Remove(((StaticStmBlockRef)cb_ref).Block);
						contblocks.Remove(cb.next);
					}
				}
				while (to_do.Count != 0)
				{
					var bl = to_do.First();
					to_do.Remove(bl);
					// A queued next can be null, and visited stops any block being processed
					// twice.
					if (bl == null) continue;
					if (!visited.Add(bl)) continue;
					var new_stms = new List<StmBase>();
					var res = StmParser_implementation______.StmParser_implementation______.GetBlockChain(bl, new List<StmBlock>(), new_stms, new List<int>(), contblocks.Contains(bl));
					// For every state except OS_Recall the next link is cleared. bl then takes the
					// statements GetBlockChain collected.
					switch (res)
					{
						case StmParser_implementation______.OutputState.OS_Good:
						case StmParser_implementation______.OutputState.OS_Mergable:
						case StmParser_implementation______.OutputState.OS_NotVisit:
							{
								bl.next = null;
								break;
							}
						case StmParser_implementation______.OutputState.OS_Recall:
							{
								break;
							}
					}
					bl.Statements = new_stms;

					// Once a block has a dynamic reference, curr_start_pos_def stays false and
					// nothing more is queued in this pass. Re-adding bl is harmless because it is
					// already visited.
					if (curr_start_pos_def)
					{
						var fref_all = bl.GetAllFRefs().ToArray();
						curr_start_pos_def = fref_all.All(r => r is StaticStmBlockRef);
						if (!curr_start_pos_def)
						{
							continue;
						}
						to_do.Add(bl);
						foreach (var fref in fref_all.Select(r => (r as StaticStmBlockRef).Block))
						{
							to_do.Add(fref);

						}

						to_do.Add(bl.next);
					}
				}
				// Unreached blocks are removed only when no reached block jumps dynamically,
				// because such a target is not known here.
				if (start_pos_def && !visited.Any(smb => smb.GetAllFRefs().Any(sb => sb is DynamicStmBlockRef)))
				{
					foreach (var ss in Blocks.ToList())
						if (!visited.Contains(ss.Value)) Blocks.Remove(ss.Key);
				}

				foreach (var smb in Blocks.Values)
				{
					var all_exts = smb.Statements.Select(sb => sb as ExprStm)
						.Where(es => !(es == null)).ToList();
					foreach (var es in all_exts)
					{
						var all_uses = new List<Tuple<StmBase, OptExprWrapper>>();
						// repl is the assigned expression in variable form, and deps lists the
						// variables it reads.
						var repl = es.Expression.GetMain().UnFixVarExprs(es.Expression.n_vars_names, es.Expression.s_vars_names, es.Expression.o_vars_names) as OptExprBase;
						var deps = UnOptVarExpr.VarNames(repl).ToList();
						var reassigned = false;
						// Collects later uses in the same block and stops at a write to es.vname
						// or to any of deps, since uses after that would see another value.
						// reassigned ends true when the last scanned statement writes es.vname.
						foreach (var stm in smb.Statements.SkipWhile(sb => sb != es).Skip(1))
						{
							all_uses.AddRange(stm.FindVarUsages(es.vname)
								.Where(x => !(x == null)).Select(x => Tuple.Create(stm, x)));
							reassigned = WritesVar(stm, es.vname);
							if (reassigned && optIndependentOfLocalState == true || deps.Any(d => WritesVar(stm, d)))
								break;
						}
						// visit means the assignment must be kept. It starts true unless the block
						// reassigns the variable, and the scan of the following blocks can only
						// set it to true.
						bool visit = !reassigned;
						if (smb.next != null && !reassigned)
						{
							var next_seen = new HashSet<StmBase>();
							foreach (var nstm in smb.next.EnumrNextStms())
							{
								if (
									nstm == null ||
									optIndependentOfFilesMerge == true ||
									nstm.FindVarUsages(es.vname).Any(x => !(x == null))
									)
								{
									visit = true;
									break;
								}
								if (!next_seen.Add(nstm))
									break;
								if (nstm is ExprStm ns && optIndependentOfLocalState == true && ns.vname == es.vname)
								{
									break;
								}
							}
						}
						// Substitutes when the expression is simple or used at most once, and when
						// it does not read its own variable unless reassigned. For example, x = a
						// + b used once is inlined, and the assignment is dropped only when x is
						// reassigned later in the block.
						if ((repl is IOptSimpleExpr || all_uses.Count < 2) && (reassigned || !deps.Contains(es.vname)))
						{
							foreach (var u in all_uses)
								u.Item2.ReplaceVar(es.vname, repl);
							if (!visit)
								smb.Statements.Remove(es);
							if (all_uses.Count > 0 || !visit)
								TryOpt = true;
						}
						else if (all_uses.Count > 0)
						{
							// Otherwise the assignment moves to just before its first use. With es
							// at index 2 and the use at 5, nl is 3; removing es shifts the use to
							// 4, and inserting at 4 puts es right before it.
							var pos = all_uses[0];
							var pos_l = pos.Item1.Block.Statements;
							var i = pos_l.IndexOf(pos.Item1);
							var nl = pos_l.IndexOf(es) + 1;
							if (nl != i)
							{
								pos_l.Remove(es);
								pos_l.Insert(i - 1, es);
							}
						}
					}
				}
			} while (TryOpt);

			// When every reference is static no file can be loaded later, so the file set is
			// released. Blocks are sealed again after the rewriting.
			var all_static = Blocks.Values.SelectMany(smb => smb.GetAllFRefs())
				.All(r => r is StaticStmBlockRef);
			if (all_static)
				this.LoadedFiles = null;
			foreach (var p in Blocks.Values)
				p.Seal();
		}

		/// <summary>
		/// Записывает ли оператор значение переменной
		/// </summary>
		internal static bool WritesVar(StmBase stm, string vn)
		{
			// Optimize stops substitution at such a write. Statements of any other kind count as
			// writing no variable.
			switch (stm)
			{
				case ExprStm s: return s.vname == vn;
				case OperRandom s: return s.vname == vn;
				case OperGetKey s: return s.vname == vn;
				case OperConstGetKey s: return s.vname == vn;
				case OperGetKeyTrigger s: return s.vname == vn;
				case OperConstGetKeyTrigger s: return s.vname == vn;
				case OperGetMousePos s: return s.XVarName == vn || s.YVarName == vn;
				default: return false;
			}
		}

		public void Execute()
		{
			this.Execute(read_start_lbl_name);
		}
		public void Execute(string entry_point)
		{
			// A bare file path maps to that file's opening block, whose key ends in '#'.
			if (!entry_point.Contains("#"))
				entry_point += "#";
			if (!Blocks.ContainsKey(entry_point))
				throw new EntryPointNotFoundException(null);
			var ec = new ExecutingContext(this, Blocks[entry_point], 10000);
			if (start_pos_def && !ec.curr.StartPos)
				throw new CanOnlyStartFromStartPosException(null);
			while (ec.ExecuteNext()) ;
			stoped?.Invoke();
		}

		/// <summary>
		/// First loads the files named by dynamic references whose source evaluates to a constant
		/// string, repeating until a pass reads nothing new. The layout is: the marker, the start
		/// file name, the block count, the file count, then for each file its relative path, its
		/// block count, and each label without '#' followed by the block data.
		/// </summary>
		public void Save(System.IO.Stream str)
		{
			if (LoadedFiles != null)
				while (true)
				{
					var nothing_read = true;
					var list = Blocks.Values.SelectMany(sb => sb.GetAllFRefs())
						.OfType<DynamicStmBlockRef>().Where(x => !(x == null)).Select(x => x.Source).ToList();
					foreach (var r in list)
					{
						var rx = r.Optimize(new HashSet<string>(), new HashSet<string>());
						if (rx is SInputSValue && ReadFile(null, rx.res))
							nothing_read = false;
					}
					if (nothing_read == true) break;
				}
			var sw = new StreamWriter(str);
			sw.Write("!PreComp=");
			// Flushing puts the marker text in the stream before the binary data.
			sw.Flush();
			var bw = new BinaryWriter(str);
			var to_write = read_start_lbl_name.Substring(read_start_lbl_name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			bw.Write(!to_write.Contains("#") ? to_write : to_write.Remove(to_write.IndexOf('#')));
			// Each key is split at its first '#' into file path and label, and blocks are grouped
			// by file.
			var by_file = Blocks.Select(p => { var p1 = p.Key.Split(new char[] { '#' }, 2); return Tuple.Create(p1, p.Value); })
				.GroupBy(p1 => p1.Item1[0], p2 => Tuple.Create(p2.Item1[1], p2.Item2)).ToList();
			bw.Write(Blocks.Count);
			bw.Write(by_file.Count);
			foreach (var p in by_file)
			{
				bw.Write(GetRelativePath(main_path, p.Key));
				var file_blocks = p.ToList();
				bw.Write(file_blocks.Count);
				foreach (var lbl_block in file_blocks)
				{
					bw.Write(lbl_block.Item1);
					lbl_block.Item2.Save(bw);
				}
			}
			str.Close();
		}
		/// <summary>
		/// Reads the layout Save writes. The main_path parameter is the loaded file's full name and
		/// hides the field, so the field is not changed. All blocks are created first so each
		/// block's Load can resolve references to the others.
		/// </summary>
		public void Load(string main_path, System.IO.BinaryReader br)
		{
			var start_pos = br.ReadString();
			var real_name = main_path.Split(Path.DirectorySeparatorChar).Last();
			main_path = System.IO.Path.GetDirectoryName(main_path);
			var all = new StmBlock[br.ReadInt32()];
			for (int k = 0; k < all.Length; k++)
				all[k] = new StmBlock(this);
			for (int j = 1, m = br.ReadInt32(), first = 0; j <= m; j++)
			{
				var fn = br.ReadString();
				// The stored start entry is renamed to the loaded file's own name, so a renamed
				// precompiled file still finds its blocks.
				if (fn == start_pos) fn = real_name;
				fn = CombinePaths(main_path, fn);
				// first marks where each file's run of blocks begins in all, since blocks are
				// stored file by file.
				var file_blocks = all.Skip(first).Take(br.ReadInt32()).ToArray();
				first += file_blocks.Length;
				for (int i = 0; i < file_blocks.Length; i++)
				{
					file_blocks[i].fname = fn;
					// Restores the '#' that Save removed, so keys match those built from text.
					file_blocks[i].Label = "#" + br.ReadString();
					file_blocks[i].Load(br, all);
				}
				for (int l = 0; l < file_blocks.Length; l++)
				{
					var lbl = fn + file_blocks[l].Label;
					if (!Blocks.ContainsKey(lbl))
						Blocks.Add(lbl, file_blocks[l]);
					else throw new DuplicateLabelNameException(null, lbl);
				}
			}
			Optimize();
		}
		/// <summary>
		/// Lists the blocks grouped by file. Each group is headed by its path relative to
		/// main_path, then each block's label and text.
		/// </summary>
		public override string ToString()
		{
			string res = "";
			var sb = new StringBuilder();
			var by_file = Blocks.Values.GroupBy(blk => blk.fname);
			foreach (var file_blocks in by_file)
			{
				sb.Append(string.Format(" (file {0})", GetRelativePath(main_path, file_blocks.Key)));
				sb.Append("\n");
				foreach (var s in file_blocks)
				{
					sb.Append(s.Label);
					sb.Append("\n");
					sb.Append(s.ToString());
					sb.Append("\n");
				}
			}
			res = sb.ToString();
			return res;
		}
	}
}
