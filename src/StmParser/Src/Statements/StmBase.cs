using System;

using System.IO;

using System.Collections.Generic;
using System.Linq;

using PABCSystem;

using ExprParser;

namespace StmParser
{
	/// <summary>
	/// Базовый объект всех конструкций
	/// </summary>
	public abstract class StmBase
	{
		/// <summary>
		/// Родительский блок
		/// </summary>
		public StmBlock Block;
		
		/// <summary>
		/// Обёртка выражения для оптимизации
		/// </summary>
		/// <param name="a">Обёрнутое выражение</param>
		/// <returns>Обёртка</returns>
		[Obsolete("It is used by optimizer and must only be called if really it has no other options")]
		public OptExprWrapper CreateOptWrapper(OptExprBase a)
		{
			return OptExprWrapper.FromExpr(null,a);
		}
		
		/// <summary>
		/// Функция, предоставляющая возможность конструкции создать блок, который хранит её
		/// </summary>
		/// <returns>Конструкция, указывающая на неё</returns>
		public virtual StmBlockRef GetBlockRef()
		{
			return Block.CreateRef(this);
		}
		
		/// <summary>
		/// Создаёт новый оператор, работающий с переменой в разных контекстах
		/// </summary>
		/// <returns>Оператор с другим доступом</returns>
		public virtual StmBase CreateUserReferencedStm()
		{
			throw new InvalidStmTypeException(ParentScript,"StmBase",this,typeof(StmBase));
		}
		
		/// <summary>
		/// Функция неокончательной оптимизации
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <returns>Оптимизированный оператор</returns>
		public abstract StmBase Optimize(HashSet<string> nvn,HashSet<string> svn);
		
		/// <summary>
		/// Функция окончательной оптимизации. Использует дополнительную функцию, которая вызывает функцию тождества
		/// </summary>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		/// <returns>Оптимизированный оператор</returns>
		public abstract StmBase FinalOptimize(HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn);

		/// <summary>
		/// Окончательная оптимизация через доп. функцию
		/// </summary>
		/// <param name="n">Новый объект</param>
		/// <param name="nvn">Имена числовых переменных</param>
		/// <param name="svn">Имена строковых переменных</param>
		/// <param name="ovn">Имена обязательных переменных</param>
		/// <returns>Новый объект, либо старый, если изменений нет</returns>
		public StmBase FinalOptimizeContainer(StmBase n,HashSet<string> nvn,HashSet<string> svn,HashSet<string> ovn)
		{
			var t=this;
			var a=n;
			t.NewIfMustBeUsed(ref a,nvn,svn,true,ovn);
			if (a==null) return this;
			return n;
		}
		/// <summary>
		/// Функция поиска использования переменной
		/// </summary>
		/// <param name="vn">Имя переменной</param>
		/// <returns>Выражения с указанной перменной</returns>
		public abstract OptExprWrapper[] FindVarUsages(string vn);
		
		/// <summary>
		/// Функция, возвращающая последний оператор блока
		/// </summary>
		/// <returns>Последний оператор родительского блока</returns>
		public virtual IOperStm GetLastBlockOper()
		{
			return Block.GetLastBlockOper();
		}
		
		/// <summary>
		/// Перемещает оператор в другой блок
		/// </summary>
		/// <param name="nbl">Новый родительский блок</param>
		/// <returns>Конструкция, указывающая на неё</returns>
		public virtual StmBlockRef Move(StmBlock nbl)
		{
			if (Block!=nbl)
			{
				Block.RemoveStm(this);
				nbl.AddStm(this);
			}
			return GetBlockRef();
		}
		
		/// <summary>
		/// Отлаживает и возвращает новый оператор, если блок заканчивается переменной, которая должна использоваться
		/// </summary>
		/// <param name="vn">Имя переменной</param>
		/// <param name="nvn">Множество всех имён числовых переменных</param>
		/// <param name="svn">Множество всех имён строковых переменных</param>
		/// <param name="oper">Происходит сдвиг или нет. Если true, тогда last будет присвоен сам себе, если же нет - last будет присвоен строке с кинутым объектом, если объект не получится привести к строке, то будет брошено исключение</param>
		/// <param name="last">Если oper==true, тогда имеет тип StmBase, иначе string</param>
		/// <returns>Новый оператор, либо null, если ничего не изменилось</returns>
		public StmBase NewIfVarBlockEndsWith(string vn,HashSet<string> nvn,HashSet<string> svn,bool oper,object last)
		{
			var o=GetLastBlockOper().GetOperForOptimize() ?? Block;
			if (o is DrctBlock)
				return new OperAssign(Block,new string[]{"asg","",vn,((DrctBlock)o).vname}).FinalOptimize(nvn,svn);
			if (oper)
				return new OperAssign(Block,new string[]{"asg","",vn,(string)last}).FinalOptimize(nvn,svn,new HashSet<string>{((IOperStm)last).GetVarWriteInOper()});
			else return new OperAssign(Block,new string[]{"asg","",vn,ObjToStr(last)}).FinalOptimize(nvn,svn);
		}

		/// <summary>
		/// Использует новый блок, если переменные ДОЛЖНЫ использоваться и блок заканчивается на поименованную переменную. Иначе использует тождество
		/// </summary>
		/// <param name="n">Блок, который нуждается в оптимизации</param>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="oper">Нужно ли делать проверку на тип блока (переменная или нет)</param>
		/// <param name="ovn">Множество имён переменных, которые ДОЛЖНЫ использоваться в новом операторе</param>
		public void NewIfMustBeUsed(ref StmBase n,HashSet<string> nvn,HashSet<string> svn,bool oper,HashSet<string> ovn)
		{
			if (ovn!=null)
			{
				foreach (var vn in ovn)
					n=NewIfMustBeUsed(n,nvn,svn,oper,vn);
			}
		}

		/// <summary>
		/// Использует новый блок, если переменные ДОЛЖНЫ использоваться и блок заканчивается на поименованную переменную. Иначе использует тождество
		/// </summary>
		/// <param name="n">Блок с переменными, который нуждается в оптимизации</param>
		/// <param name="nvn">Полное множество всех имён числовых переменных</param>
		/// <param name="svn">Полное множество всех имён строковых переменных</param>
		/// <param name="oper">Нужно ли делать проверку на тип блока (переменная или нет)</param>
		/// <param name="vn">Имя переменной</param>
		/// <returns>Тождество или новый блок, NULL - если делать совсем ничего не нужно</returns>
		public StmBase NewIfMustBeUsed(StmBase n,HashSet<string> nvn,HashSet<string> svn,bool oper,string vn)
		{
			var tmp=n.FinalOptimize(nvn,svn,new HashSet<string>{vn});
			n=(!GetLastBlockOper().OptsCompatibleVarUsage(vn))?((oper)?NewIfVarBlockEndsWith(vn,nvn,svn,true,n):NewIfVarBlockEndsWith(vn,nvn,svn,false,n)):tmp;
		return n;
		}
		
		/// <summary>
		/// Функция сохранения в двоичный поток
		/// </summary>
		/// <param name="bw">Двоичный поток для записи</param>
		public abstract void Save(BinaryWriter bw);
		
		/// <summary>
		/// Функция получения функций исполнения
		/// </summary>
		/// <returns>Функции исполнения</returns>
		public abstract IEnumerable<Action<ExecutingContext>> GetCalc();
		
		/// <summary>
		/// Указатель на интерпретатор параметров
		/// </summary>
		public IScript ParentScript;
		
		/// <summary>
		/// Варианты операторов ДИЗЪЮНКЦИЯ
		/// </summary>
		public enum DizuncMode
		{
			/// <summary>
			/// Проект
			/// </summary>
			Projection,
			/// <summary>
			/// Кон без Диз
			/// </summary>
			Conjunction,
			/// <summary>
			/// Конструкция, одновременно и Проекцией, и Конъюнкцией
			/// </summary>
			Both,
			/// <summary>
			/// Ни проекция, ни конъюнкция
			/// </summary>
			Empty,
			/// <summary>
			/// Открытый паралелизм
			/// </summary>
			Open
		};
		

		public static object[] ToObjArr<T>(T[] obj)
		{
			var r=new object[obj.Length];
			for (int i=0;i<obj.Length;i++) r[i]=obj[i];
			return r;
		}
		
		/// <summary>
		/// Создаёт массив со множеством объектов
		/// </summary>
		/// <param name="obj">Объекты</param>
		/// <returns>Массив объектов</returns>
		public static object[] ToObjArr(params Object[] obj)
		{
			return obj;
		}
		
		/// <summary>
		/// Создаёт массив со множеством объектов разных типов
		/// </summary>
		/// <returns>Массив объектов</returns>
		public static TResult[] ToTypedArr<T1,T2,T3,TResult>(T1 v1,T2 v2,T3 v3) where T1:TResult where T2:TResult where T3:TResult
		{
			return new TResult[]{v1,v2,v3};
		}
		
		
		/// <summary>
		/// Функция завершения работы программы
		/// </summary>
		[Obsolete("Wild GOTO STATEMENT! REALLY!! :)")]
		public static void Exit()
		{
			PABCSystem_implementation______.PABCSystem_implementation______.ael();
		}
		
		/// <summary>
		/// Функция приведения объекта к double
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="obj">Объект для приведения</param>
		/// <returns>Выходное значение</returns>
		public static double ObjToNum(ScriptFileNamePos snf,object obj)
		{
			return NumVToNum(snf,ObjToNumV(snf,obj));
		}

		/// <summary>
		/// Функция проверки объекта на тип числа
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="obj">Объект для приведения</param>
		/// <returns>Это число или нет</returns>
		public static bool IsNum(ScriptFileNamePos snf,object obj)
		{
			return obj is double;
		}
		
		/// <summary>
		/// Функция приведения объекта к массиву
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="obj">Объект для приведения</param>
		/// <returns>Выходное значение</returns>
		public static object[] ObjToColekt(ScriptFileNamePos snf,object obj)
		{
			object[] result;
			string str=ObjToStr(snf,obj).Trim();
			if (str.ET(0)!='[') throw new CannotBeConvertedException(snf,obj,"Массив");
			result=SUtils.GetOperParams(str);
			return result;
		}
		
		/// <summary>
		/// Функция приведения размера массива
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="oarr">Объект для приведения</param>
		/// <param name="l">Необходимый размер</param>
		/// <returns>Выходное значение</returns>
		public static object[] NormalizeColektLength(ScriptFileNamePos snf,object[] oarr,int l)
		{
			object[] result;
			int il=oarr.Length;
			if (il>l)
			{
				result=SUtils.NewArray<object>(l);
				Array.Copy(oarr,result,l);
			}
			else if (il<l)
			{
				result=SUtils.NewArray<object>(l);
				Array.Copy(oarr,result,il);
			}
			else result=oarr;
			return result;
		}
		
		/// <summary>
		/// Функция приведения объекта к int
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="obj">Объект для приведения</param>
		/// <returns>Выходное значение</returns>
		public static int ObjToInt(ScriptFileNamePos snf,object obj)
		{
			return NumToInt(snf,NumVToNum(snf,ObjToNumV(snf,obj)));
		}
		
		/// <summary>
		/// Функция получения полного имени файла и его возможного обнаружения
		/// </summary>
		/// <param name="scr">Скрипт </param>
		/// <param name="fn">Имя файла . Может быть null</param>
		/// <param name="dir">Узнавать бы директорию или нет</param>
		/// <returns>Полное имя и может ли существовать файл</returns>
		public static Tuple<bool,string> GetFullFileName(IScript scr,string fn,bool dir)
		{
			string fn1="";
			string fn_ex;
			var t=scr as Script;
			if ((t==null)||String.IsNullOrEmpty(fn)) return Tuple.Create(false,"");
			else if (Path.IsPathRooted(fn)) return Tuple.Create(true,fn);
			else
			{
				var di=new DirectoryInfo(t.curr_path);
				while ((di!=null)&&!File.Exists(fn1=di.FullName+Path.DirectorySeparatorChar+fn)) di=di.Parent;
				if (!File.Exists(fn1))
					if (dir) fn_ex=Path.GetDirectoryName(t.curr_path)+Path.DirectorySeparatorChar+fn;
					else fn_ex=Path.GetDirectoryName(new FileInfo(AppDomain.CurrentDomain.FriendlyName).DirectoryName)+Path.DirectorySeparatorChar+fn;
				else return Tuple.Create(true,fn1);
				if (!File.Exists(fn_ex))
					if (dir) return Tuple.Create(false,Path.GetDirectoryName(t.curr_path)); else return Tuple.Create(false,fn_ex);
				else return Tuple.Create(true,fn_ex);
			}
		}
		
		/// <summary>
		/// Функция получения текста из файла
		/// </summary>
		/// <param name="scr">Скрипт . Может быть null</param>
		/// <param name="fn">Имя файла</param>
		/// <returns>Выходной текст</returns>
		public static string ReadFile(IScript scr,string fn)
		{
			var t=scr as Script;
			string result="";
			try
			{
				if (t==null) result=File.ReadAllText(fn);
				else
				{
					string fn1=GetFullFileName(scr,fn,false).Item2;
					result=File.ReadAllText(fn1);
				}
				if (t!=null) if (t.ScriptRead!=null) t.ScriptRead(fn,result);
				return result;
			}
			catch (Exception ex)
			{
				if (t==null) throw new IOException("Файл не может быть открыт для чтения",ex);
				else throw new ScriptFileCannotBeReadException(scr,t==null?fn:GetFullFileName(scr,fn,false).Item2,ex);
			}
		}
		
		[ThreadStatic]static Random r;
		
		/// <summary>
		/// Функция генерации случайной величины
		/// </summary>
		/// <returns>Случайная величина</returns>
		public static double Random()
		{
			if (r==null) r=new Random();
			return r.NextDouble();
		}
		
		/// <summary>
		/// Функция получения строковня репрезентации int, позволяющая привести её к double
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="o">Объект, которой нужно получить</param>
		/// <returns>Выходное значение</returns>
		public static string ObjToNumS(ScriptFileNamePos snf,object o)
		{
			return NumToNumS(snf,NumVToNum(snf,ObjToNumV(snf,o)));
		}	
		
		/// <summary>
		/// Функция получения числового представления объекта double, int или же string. Если объект - строка, тогда приводит её к числу
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="obj">Объект, который нужно получить</param>
		/// <returns>Выходное значение</returns>
		public static object ObjToNumV(ScriptFileNamePos snf,object obj)
		{
			string tmp=ObjToStr(snf,obj);
			int i1=0,i2=tmp.LastIndexOf('[');
			if (i2==-1) i2=tmp.Length;
			if (!tmp.Substring(i1,i2-i1).ToCharArray().All(a=>((a>='0')&&(a<='9'))||(a=='.')||(a=='-')||(a=='+')))
				throw new CannotBeConvertedException(snf,obj,"Числовое значение");
			switch (tmp.Count(a=>a=='.'))
			{
				case 0:return NumToInt(snf,Double.Parse(tmp,System.Globalization.CultureInfo.InvariantCulture));
				case 1:return Double.Parse(tmp,System.Globalization.CultureInfo.InvariantCulture);
				default:throw new CannotBeConvertedException(snf,obj,"Числовое значение");
			}
		}
		
		/// <summary>
		/// Функция преобразования целого double в int
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="num">Число</param>
		/// <returns>Возвращённое целое</returns>
		public static int NumToInt(ScriptFileNamePos snf,double num)
		{
			if (num%1!=0) throw new CannotBeConvertedException(snf,num,"Целочисленное значение");
			return (int)num;
		}

		/// <summary>
		/// Функция преобразования целочисленной формы DoubleVInt в DoubleV
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="a">Значение с целочисленной формой</param>
		/// <returns>Значение с womble формой</returns>
		public static double NumVToNum(ScriptFileNamePos snf,object a)
		{
			if (a is double) return (double)a;
			if (a is int) return (double)(int)a;
			if (a is string) return NumVToNum(snf,ObjToNumV(snf,a));
			throw new CannotBeConvertedException(snf,a,"Числовое значение");
		}
		
		/// <summary>
		/// Функция преобразования вещественного double в строку
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="num">Число</param>
		/// <returns>Возвращённое целое</returns>
		public static string NumToNumS(ScriptFileNamePos snf,double num)
		{
			if (num%1!=0) return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (SUtils.IsToleranceValue(num%1)) return NumToInt(snf,num).ToString(System.Globalization.CultureInfo.InvariantCulture);
			return ((int)num).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Функция преобразования целочисленной формы DoubleVInt в строку
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="a">Значение с целочисленной формой</param>
		/// <returns>Значение с womble формой</returns>
		public static string NumVToNumS(ScriptFileNamePos snf,object a)
		{
			if (a is double) return NumToNumS(snf,(double)a);
			if (a is int) return ((int)a).ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (a is string) return NumToNumS(snf,NumVToNum(snf,ObjToNumV(snf,a)));
			throw new CannotBeConvertedException(snf,a,"Числовое значение");
		}
		
		/// <summary>
		/// Функция приведения объекта к строке
		/// </summary>
		/// <param name="o">Объект для приведения</param>
		/// <returns>Строковое значение</returns>
		public static string ObjToStr(object o)
		{
			if (o is String) return (String)o;
			else if (o is double) return NumToNumS(null,(double)o);
			else if (o is int) return ((int)o).ToString(System.Globalization.CultureInfo.InvariantCulture);
			else if (o is object[]) return "["+((object[])o).ConvertToString().JoinIntoString()+"]";
			else if (o == null) return "[]";
			else return o.ToString();
		}
		
		/// <summary>
		/// Функция приведения объекта к строке
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="o">Объект для приведения</param>
		/// <returns>Строковое значение</returns>
		public static string ObjToStr(ScriptFileNamePos snf,object o)
		{
			return ObjToStr(o);
		}
	}

	/// <summary>
	/// Конструкция, которая может выполнятся без указания контекста
	/// </summary>
	public interface INPlainStm {}
	/// <summary>
	/// Конструкция, которая не имеет именнованных переменных
	/// </summary>
	public interface INPlainVarStm {}
}
