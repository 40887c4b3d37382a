using PABCSystem;
using ExprParser;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;


namespace StmParser
{
	/// <summary>
	/// Конструкция ЕСЛИ
	/// </summary>
	public sealed class OperCallIf: OperStmBase, ICallOper,IJumpCallOper,IContextJumpOper,IFileRefStm
	{
		/// <summary>
		/// Левое выражение
		/// </summary>
		public OptExprWrapper LeftExpr;
		/// <summary>
		/// Правое выражение
		/// </summary>
		public OptExprWrapper RightExpr;
		/// <summary>
		/// Тип сравнения
		/// </summary>
		public comprT compr;
		/// <summary>
		/// Вызываемый блок при истинности
		/// </summary>
		public StmBlockRef CalledBlock1;
		/// <summary>
		/// Вызываемый блок при ложности
		/// </summary>
		public StmBlockRef CalledBlock2;
		
		internal void Calc(ExecutingContext ec)
		{
			ec.Push(Block.next);
			var l=LeftExpr.Calc(ec.NumericVars,ec.StringVars);
			var r=RightExpr.Calc(ec.NumericVars,ec.StringVars);
			ec.next=comp_obj(l,r)?CalledBlock1.GetBlock(ec.curr):CalledBlock2.GetBlock(ec.curr);
		}
		
		/// <summary>
		/// Возвращает все ссылки на блоки
		/// </summary>
		/// <returns>Перечисляемая коллекция всех ссылок на блоки</returns>
		public IEnumerable<StmBlockRef> GetRefs()
		{
			return new StmBlockRef[]{CalledBlock1,CalledBlock2};
		}
		
		/// <summary>
		/// Конструктор из строки
		/// </summary>
		/// <param name="sb">Родительский блок</param>
		/// <param name="par">Параметры конструкции</param>
		public OperCallIf(StmBlock sb,string[] par)
		{
			if (par.Length<6) throw new InsufficientOperParamCount(sb.ParentScript,6,par);
			if (par[2].Length!=1) throw new InvalidCompNameException(sb.ParentScript,par[2]);
			switch (par[2][0])
			{
				case '=':compr=comprT.equ;
				break;
				case '<':compr=comprT.less;
				break;
				case '>':compr=comprT.more;
				break;
				default:throw new InvalidCompNameException(sb.ParentScript,par[2]);
			}
			LeftExpr=OptExprWrapper.FromExpr(Expr.FromString(par[1]),null);
			RightExpr=OptExprWrapper.FromExpr(Expr.FromString(par[3]),null);
			CalledBlock1=new DynamicStmBlockRef(new DInputSValue(par[4]));
			CalledBlock2=new DynamicStmBlockRef(new DInputSValue(par[5]));
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal OperCallIf()
		{
		}
		
		internal bool comp_obj(object o1,object o2)
		{
			bool result=false;
			if ((o1 is double)&&(o2 is double))switch (compr)
			{
				case comprT.equ:result=(double)o1==(double)o2;break;
				case comprT.less:result=(double)o1<(double)o2;break;
				case comprT.more:result=(double)o1>(double)o2;break;
			}
			else switch (compr)
			{
				case comprT.equ:result=StmBase.ObjToStr(o1)==StmBase.ObjToStr(o2);break;
				case comprT.less:result=String.CompareOrdinal(StmBase.ObjToStr(o1),StmBase.ObjToStr(o2))<0;break;
				case comprT.more:result=String.CompareOrdinal(StmBase.ObjToStr(o1),StmBase.ObjToStr(o2))>0;break;
			}
			return result;
		}
		
		/// <summary>
		/// Полный конструктор без ссылки на родителя
		/// </summary>
		/// <param name="e1">Левое выражение</param>
		/// <param name="e2">Правое выражение</param>
		/// <param name="compr">Тип сравнения</param>
		/// <param name="CalledBlock1">Вызываемый блок</param>
		/// <param name="CalledBlock2">Вызываемый блок</param>
		/// <param name="bl">Родительский блок</param>
		public OperCallIf(OptExprWrapper e1,OptExprWrapper e2,comprT compr,StmBlockRef CalledBlock1,StmBlockRef CalledBlock2,StmBlock bl)
		{
			LeftExpr=e1;
			RightExpr=e2;
			this.compr=compr;
			this.CalledBlock1=CalledBlock1;
			this.CalledBlock2=CalledBlock2;
			Block=bl;
			ParentScript=bl.ParentScript;
		}
		
		/// <summary>
		/// Функция оптимизации. Использует дополнительную функцию
		/// </summary>
		/// <param name="ne1">Левое выражение</param>
		/// <param name="ne2">Правое выражение</param>
		/// <param name="nCalledBlock1">Вызываемый блок при истинности</param>
		/// <param name="nCalledBlock2">Вызываемый блок при ложности</param>
		/// <param name="optf">Функция трансформации результата</param>
		/// <returns>Итоговая конструкция</returns>
		public StmBase Simplify(OptExprWrapper ne1, OptExprWrapper ne2,StmBlockRef nCalledBlock1,StmBlockRef nCalledBlock2,Func<StmBase,StmBase> optf)
		{
			if ((ne1.GetMain() is IOptLiteralExpr)&&(ne2.GetMain() is IOptLiteralExpr))
			    return optf(new OperCall(comp_obj(ne1.GetMain().GetRes(),ne2.GetMain().GetRes())?nCalledBlock1:nCalledBlock2, Block));
			if ((LeftExpr==ne1)&&(RightExpr==ne2)&&(CalledBlock1==nCalledBlock1)&&(CalledBlock2==nCalledBlock2)) return this;
			return new OperCallIf(ne1,ne2,compr,nCalledBlock1,nCalledBlock2,Block);
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase Optimize(HashSet<string> nvn,HashSet<string> svn)
		{
			return Simplify(LeftExpr.Optimize(nvn,svn),RightExpr.Optimize(nvn,svn),CalledBlock1.Optimize(Block,nvn,svn),CalledBlock2.Optimize(Block,nvn,svn),a=>
			              {
			                  return a;
			              });
		}
		
		/// <summary>
		/// Функция окончательной оптимизации. Использует дополнительную функцию, которая вызывает функцию тождества
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase FinalOptimize(HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn)
		{
			return Simplify(LeftExpr.FinalOptimize(nvn,svn,ovn),RightExpr.FinalOptimize(nvn,svn,ovn),CalledBlock1.FinalOptimize(Block,nvn,svn,ovn),CalledBlock2.FinalOptimize(Block,nvn,svn,ovn),
			                  new CallFinalOptimizeContext(nvn,svn,ovn).FinalOptimizeCallStmt);
		}
		
		/// <summary>
		/// Функция поиска использования переменной
		/// </summary>
		/// <param name="vn">Имя переменной</param>
		/// <returns>Выражения с указанной перменной</returns>
		public override OptExprWrapper[] FindVarUsages(string vn)
		{
			return new OptExprWrapper[]{LeftExpr.DoesUseVar(vn)?LeftExpr:null,RightExpr.DoesUseVar(vn)?RightExpr:null,CalledBlock1.FindVarUsages(vn),CalledBlock2.FindVarUsages(vn)};
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.call);
			bw.Write((byte)OpCallType.iftp);
			LeftExpr.Save(bw);
			bw.Write((byte)compr);
			RightExpr.Save(bw);
			CalledBlock1.Save(bw);
			CalledBlock2.Save(bw);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <param name="sbs">Массив блоков, из которого будет извлечена ссылка</param>
		/// <returns>Загруженный оператор</returns>
		public static OperStmBase Load(BinaryReader br,StmBlock[] sbs)
		{
			var t=new OperCallIf();
			t.LeftExpr=OptExprWrapper.Load(br);
			var b=br.ReadByte();
			switch (b)
			{
				case (byte)comprT.equ:t.compr=comprT.equ;break;
				case (byte)comprT.less:t.compr=comprT.less;break;
				case (byte)comprT.more:t.compr=comprT.more;break;
				default:throw new InvalidComprTException(b);
			}
			t.RightExpr=OptExprWrapper.Load(br);
			t.CalledBlock1=StmBlockRef.Load(br,sbs);
			t.CalledBlock2=StmBlockRef.Load(br,sbs);
			return t;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{CalledBlock1.GetCalc(),CalledBlock2.GetCalc(),Calc};
		} 
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result=String.Format("CallIf {0} {1} {2} {3} {4}",LeftExpr,Enum.GetName(compr.GetType(),compr),RightExpr,CalledBlock1,CalledBlock2);
			return result;
		}
	}

	/// <summary>
	/// Конструкция ДОСТУП
	/// </summary>
	public sealed class OperSusp: OperStmBase
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public OperSusp()
		{
		}
		
		internal static void Calc(ExecutingContext ec)
		{
			if (ec.Script.susp_called==null) Thread.CurrentThread.Suspend();
			else ec.Script.susp_called();
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.cont);
			bw.Write((byte)OpContType.susp);
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{Calc};
		}
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result="Susp //Const";
			return result;
		}
	}

	/// <summary>
	/// Конструкция ВОЗВРАТ
	/// </summary>
	public sealed class OperReturn: OperStmBase,IContextJumpOper
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public OperReturn()
		{
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.cont);
			bw.Write((byte)OpContType.reta);
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase Optimize(HashSet<string> nvn,HashSet<string> svn)
		{
			Block.next=null;
			return null;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{};
		}
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result="Return //Const";
			return result;
		}
	}

	/// <summary>
	/// Конструкция СТОП
	/// </summary>
	public sealed class OperHalt: OperStmBase,IContextJumpOper
	{
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		public OperHalt()
		{
		}
		
		internal static void Calc(ExecutingContext ec)
		{
			PABCSystem.PABCSystem.Halt();
		}
		
		internal static void CalcSuppr(ExecutingContext ec)
		{
			if (ec.Script.Output!=null) ec.Script.Output("%halted");
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.cont);
			bw.Write((byte)OpContType.halt);
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{ParentScript.SupprIO!=null?(Action<ExecutingContext>)CalcSuppr:Calc};
		} 
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result="Halt //Const";
			return result;
		}
	}

	/// <summary>
	/// Конструкция УСП
	/// </summary>
	public sealed class OperConstSleep: OperStmBase
	{
		/// <summary>
		/// Кол-во милисекунд
		/// </summary>
		public int Milliseconds;
		
		internal void Calc(ExecutingContext ec)
		{
			PABCSystem.PABCSystem.Sleep(Milliseconds);
		}
		
		/// <summary>
		/// Конструктор с указанием всех параметров
		/// </summary>
		/// <param name="l">Кол-во милисекунд</param>
		/// <param name="bl">Родительский блок</param>
		public OperConstSleep(int l,StmBlock bl)
		{
			Milliseconds=l;
			Block=bl;
			ParentScript=bl.ParentScript;
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal OperConstSleep()
		{
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.misc);
			bw.Write((byte)OpMiscType.SleepC);
			bw.Write(Milliseconds);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <returns>Загруженный оператор</returns>
		public static OperStmBase Load(BinaryReader br)
		{
			var t=new OperConstSleep();
			t.Milliseconds=br.ReadInt32();
			return t;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{Calc};
		} 
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result=String.Format("Sleep {0} //Const",Milliseconds);
			return result;
		}
	}

	/// <summary>
	/// Конструкция ВЫВОД
	/// </summary>
	public sealed class OperConstOutput: OperStmBase
	{
		/// <summary>
		/// Объект выводимого значения
		/// </summary>
		public string Text="";
		
		internal void Calc(ExecutingContext ec)
		{
			var output=ec.Script.Output;
			if (output!=null) output(Text);
		}
		
		/// <summary>
		/// Конструктор с указанием всех параметров
		/// </summary>
		/// <param name="text">Выводимый объект</param>
		/// <param name="bl">Блок, которым владеет конструкция</param>
		public OperConstOutput(string text,StmBlock bl)
		{
			Text=text;
			Block=bl;
			ParentScript=bl.ParentScript;
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal OperConstOutput()
		{
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.misc);
			bw.Write((byte)OpMiscType.OutputC);
			bw.Write(Text);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <returns>Загруженный оператор</returns>
		public static OperStmBase Load(BinaryReader br)
		{
			var t=new OperConstOutput();
			t.Text=br.ReadString();
			return t;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{Calc};
		} 
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result=String.Format("Output \"{0}\" //Const",Text);
			return result;
		}
	}

	/// <summary>
	/// Конструкция ВВД
	/// </summary>
	public sealed class OperSleep: OperStmBase
	{
		/// <summary>
		/// Кол-во милисекунд
		/// </summary>
		public InputNValue Duration;
		
		internal void Calc(ExecutingContext ec)
		{
			var l=StmBase.NumToInt(null,(Duration.res));
			if (l<0) throw new InvalidSleepLengthException(ec.Script,l);
			PABCSystem.PABCSystem.Sleep(l);
		}
		
		/// <summary>
		/// Конструктор из строки
		/// </summary>
		/// <param name="sb">Родитель</param>
		/// <param name="par">Параметры конструкции</param>
		public OperSleep(StmBlock sb, string[] par)
		{
			if (par.Length<2) throw new InsufficientOperParamCount(sb.ParentScript,2,par);
			Duration=new DInputNValue(par[1]);
		}
		
		/// <summary>
		/// Конструктор с указанием всех параметров
		/// </summary>
		/// <param name="l">Кол-во милисекунд</param>
		/// <param name="bl">Родительский блок</param>
		public OperSleep(InputNValue l,StmBlock bl)
		{
			Duration=l;
			Block=bl;
			ParentScript=bl.ParentScript;
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal OperSleep()
		{
		}
		
		/// <summary>
		/// Функция оптимизации. Использует дополнительную функцию
		/// </summary>
		/// <param name="nl">Кол-во милисекунд</param>
		/// <returns>Итоговая конструкция</returns>
		public StmBase Simplify(InputNValue nl)
		{
			int milliseconds;
			if (nl is SInputNValue)
			{
				milliseconds=StmBase.NumToInt(null,nl.res);
				if (milliseconds<0) throw new InvalidSleepLengthException(null,milliseconds);
				return new OperConstSleep(milliseconds,Block);
			}
			else if (nl==Duration) return this;
			return new OperSleep(nl,Block);
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase Optimize(HashSet<string> nvn,HashSet<string> svn)
		{
			return Simplify(Duration.Optimize(nvn,svn));
		}
		
		/// <summary>
		/// Функция окончательной оптимизации. Использует дополнительную функцию, которая вызывает функцию тождества
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase FinalOptimize(HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn)
		{
			return Simplify(Duration.FinalOptimize(nvn,svn,ovn));
		}
		
		/// <summary>
		/// Функция поиска использования переменной
		/// </summary>
		/// <param name="vn">Имя переменной</param>
		/// <returns>Выражения с указанной перменной</returns>
		public override OptExprWrapper[] FindVarUsages(string vn)
		{
			return new OptExprWrapper[]{Duration.FindVarUsages(vn)};
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.misc);
			bw.Write((byte)OpMiscType.Sleep);
			Duration.Save(bw);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <returns>Загруженный оператор</returns>
		public static OperStmBase Load(BinaryReader br)
		{
			var t=new OperSleep();
			t.Duration=InputNValue.Load(br);
			return t;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{Duration.GetCalc(),Calc};
		}
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result=String.Format("Sleep {0}",Duration);
			return result;
		}
	}

	/// <summary>
	/// Конструкция СЛ
	/// </summary>
	public sealed class OperRandom: OperStmBase
	{
		/// <summary>
		/// Имя числовой переменной
		/// </summary>
		public string vname="";
		
		internal void Calc(ExecutingContext ec)
		{
			ec.SetVar(vname,PABCSystem.PABCSystem.Random());
		}
		
		/// <summary>
		/// Конструктор из строки
		/// </summary>
		/// <param name="sb">Родитель</param>
		/// <param name="par">Параметры конструкции</param>
		public OperRandom(StmBlock sb, string[] par)
		{
			if (par.Length<2) throw new InsufficientOperParamCount(sb.ParentScript,2,par);
			vname=par[1];
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal OperRandom()
		{
		}
		
		/// <summary>
		/// Функция оптимизации. Использует дополнительную функцию
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		/// <returns>Итоговая конструкция</returns>
		public StmBase Simplify(HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn)
		{
			StmBase result=this;
			nvn.Add(vname);
			svn.Remove(vname);
			if (ovn!=null) ovn.Remove(vname);
			return result;
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase Optimize(HashSet<string> nvn,HashSet<string> svn)
		{
			return Simplify(nvn,svn,null);
		}
		
		/// <summary>
		/// Функция окончательной оптимизации. Использует дополнительную функцию, которая вызывает функцию тождества
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase FinalOptimize(HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn)
		{
			return Simplify(nvn,svn,ovn);
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.misc);
			bw.Write((byte)OpMiscType.Random);
			bw.Write(vname);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <returns>Загруженный оператор</returns>
		public static OperStmBase Load(BinaryReader br)
		{
			var t=new OperRandom();
			t.vname=br.ReadString();
			return t;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{Calc};
		}
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result=String.Format("Random {0} //Const",vname);
			return result;
		}
	}

	/// <summary>
	/// Конструкция ВЫВОД обычная
	/// </summary>
	public sealed class OperOutput: OperStmBase
	{
		/// <summary>
		/// Объект выводимого значения
		/// </summary>
		public InputSValue OutputValue;
		
		internal void Calc(ExecutingContext ec)
		{
			var output=ec.Script.Output;
			if (output!=null) output(OutputValue.res);
		}
		
		/// <summary>
		/// Конструктор из строки
		/// </summary>
		/// <param name="sb">Родитель</param>
		/// <param name="par">Параметры конструкции</param>
		public OperOutput(StmBlock sb, string[] par)
		{
			if (par.Length<2) throw new InsufficientOperParamCount(sb.ParentScript,2,par);
			OutputValue=new DInputSValue(par[1]);
		}
		
		/// <summary>
		/// Конструктор с указанием всех параметров
		/// </summary>
		/// <param name="value">Выводимый объект</param>
		/// <param name="bl">Блок, которым владеет конструкция</param>
		public OperOutput(InputSValue value,StmBlock bl)
		{
			OutputValue=value;
			Block=bl;
			ParentScript=bl.ParentScript;
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal OperOutput()
		{
		}
		
		/// <summary>
		/// Функция оптимизации. Использует дополнительную функцию
		/// </summary>
		/// <param name="nvalue">Выводимый объект</param>
		/// <returns>Итоговая конструкция</returns>
		public StmBase Simplify(InputSValue nvalue)
		{
			if (nvalue is SInputSValue) return new OperConstOutput(nvalue.res,Block);
			else if (OutputValue==nvalue) return this;
			return new OperOutput(nvalue,Block);
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase Optimize(HashSet<string> nvn,HashSet<string> svn)
		{
			return Simplify(OutputValue.Optimize(nvn,svn));
		}
		
		/// <summary>
		/// Функция окончательной оптимизации. Использует дополнительную функцию, которая вызывает функцию тождества
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase FinalOptimize(HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn)
		{
			return Simplify(OutputValue.FinalOptimize(nvn,svn,ovn));
		}
		
		/// <summary>
		/// Функция поиска использования переменной
		/// </summary>
		/// <param name="vn">Имя переменной</param>
		/// <returns>Выражения с указанной перменной</returns>
		public override OptExprWrapper[] FindVarUsages(string vn)
		{
			return new OptExprWrapper[]{OutputValue.FindVarUsages(vn)};
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)OpType.misc);
			bw.Write((byte)OpMiscType.Output);
			OutputValue.Save(bw);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <returns>Загруженный оператор</returns>
		public static OperStmBase Load(BinaryReader br)
		{
			var t=new OperOutput();
			t.OutputValue=InputSValue.Load(br);
			return t;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{OutputValue.GetCalc(),Calc};
		}
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result=String.Format("Output {0}",OutputValue);
			return result;
		}
	}

	/// <summary>
	/// Конструкция !ссфайл
	/// </summary>
	public sealed class DrctFRef: DrctStmBase,IFileRefStm
	{
		/// <summary>
		/// Массив имён файлов
		/// </summary>
		public string[] FileNames;
		
		internal void Calc(ExecutingContext ec)
		{
			foreach (var fn in FileNames)
			{
				ParentScript.ReadFile(null,Script.CombinePaths(Path.GetDirectoryName(Block.fname),fn));
			}
		}
		
		/// <summary>
		/// Возвращает все ссылки на блоки
		/// </summary>
		/// <returns>Перечисляемая коллекция всех ссылок на блоки</returns>
		public IEnumerable<StmBlockRef> GetRefs()
		{
			return FileNames.Select(a=>new DynamicStmBlockRef(new SInputSValue(a)).Optimize(Block));
		}
		
		/// <summary>
		/// Конструктор из строки
		/// </summary>
		/// <param name="par">Параметры конструкции</param>
		public DrctFRef(string[] par)
		{
			FileNames=PABCSystem_implementation______.PABCSystem_implementation______.ConvertAll(par,a=>{string result="";
			                   	var t=OptExprWrapper.FromExpr(Expr.FromString(a),null).GetMain();
			                   	t=t.Optimize() as OptExprBase;
			                   	if (!(t is IOptLiteralExpr)) throw new DrctFRefNotConstException(a,t);
			                   	result=ObjToStr(t.GetRes());
			                   	return result;
			                   });
		}
		
		/// <summary>
		/// Конструктор по умолчанию
		/// </summary>
		protected internal DrctFRef()
		{
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public override StmBase Optimize(HashSet<string> nvn,HashSet<string> svn)
		{
			Calc(null);
			return null;
		}
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public override IEnumerable<Action<ExecutingContext>> GetCalc()
		{
			return new Action<ExecutingContext>[]{Calc};
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public override void Save(BinaryWriter bw)
		{
			base.Save(bw);
			bw.Write((byte)1);
			bw.Write((byte)OpDrctType.FileRef);
			bw.Write(FileNames.Length);
			foreach (var fn in FileNames) bw.Write(fn);
		}
		
		/// <summary>
		/// Функция загрузки из двоичного потока
		/// </summary>
		/// <param name="br">Двоичный поток для чтения</param>
		/// <returns>Загруженный оператор</returns>
		public static DrctStmBase Load(BinaryReader br)
		{
			var t=new DrctFRef();
			t.FileNames=new string[br.ReadInt32()];
			for (int i=0;i<t.FileNames.Length;i++) t.FileNames[i]=br.ReadString();
			return t;
		}
		
		/// <summary>
		/// Функция преоразования в строку
		/// </summary>
		/// <returns>Строковая репрезентация</returns>
		public override string ToString()
		{
			string result="";
			result="!FRef"+PABCSystem_implementation______.PABCSystem_implementation______.JoinIntoString(FileNames.Select(a=>" "+a));
			return result;
		}
	}
}
