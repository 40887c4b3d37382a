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
	public abstract partial class StmBase
	{
		
		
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
		/// Варианты операторов ДИЗЪЮНКЦИЯ
		/// </summary>
		public enum DisjunctionMode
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
			PABCSystem.PABCSystem.Halt();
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
			return obj is double || obj is int;
		}
		
		/// <summary>
		/// Функция приведения объекта к массиву
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="obj">Объект для приведения</param>
		/// <returns>Выходное значение</returns>
		public static object[] ObjToCollection(ScriptFileNamePos snf,object obj)
		{
			object[] result;
			string str=ObjToStr(snf,obj).Trim();
			if (!str.StartsWith('[')) throw new CannotBeConvertedException(snf,obj,"Массив");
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
		public static object[] NormalizeCollectionLength(ScriptFileNamePos snf,object[] oarr,int l)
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
				var di=new DirectoryInfo(t.MainPath);
				while ((di!=null)&&!File.Exists(fn1=di.FullName+Path.DirectorySeparatorChar+fn)) di=di.Parent;
				if (!File.Exists(fn1))
					if (dir) fn_ex=Path.GetDirectoryName(t.MainPath)+Path.DirectorySeparatorChar+fn;
					else fn_ex=Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)+Path.DirectorySeparatorChar+fn;
				else return Tuple.Create(true,fn1);
				if (!File.Exists(fn_ex))
					if (dir) return Tuple.Create(false,Path.GetDirectoryName(t.MainPath)); else return Tuple.Create(false,fn_ex);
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
			if (!tmp.Substring(i1,i2-i1).ToCharArray().All(a=>((a>='0')&&(a<='9'))||(a=='.')||(a=='-')||(a=='+'))||!Double.TryParse(tmp,System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out _))
				throw new CannotBeConvertedException(snf,obj,"Числовое значение");
			switch (tmp.Count(a=>a=='.'))
			{
				case 0:return NumToInt(snf,Double.Parse(tmp,System.Globalization.CultureInfo.InvariantCulture));
				case 1:return Double.Parse(tmp,System.Globalization.CultureInfo.InvariantCulture);
				default:throw new CannotBeConvertedException(snf,obj,"Числовое значение");
			}
		}
		

		/// <summary>
		/// Функция преобразования целочисленной формы DoubleVInt в DoubleV
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="a">Значение с целочисленной формой</param>
		/// <returns>Значение с вещественной формой</returns>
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
			if (!SUtils.IsToleranceValue(num%1)) return num.ToString(System.Globalization.CultureInfo.InvariantCulture);
			if (SUtils.IsToleranceValue(num%1)) return NumToInt(snf,num).ToString(System.Globalization.CultureInfo.InvariantCulture);
			return ((int)num).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Функция преобразования целочисленной формы DoubleVInt в строку
		/// </summary>
		/// <param name="snf">Позиция и имя файла с исходным текстом . Может быть null</param>
		/// <param name="a">Значение с целочисленной формой</param>
		/// <returns>Значение со строковой формой</returns>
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
