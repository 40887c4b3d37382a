// Stand-in for the PascalABC.NET runtime (namespaces PABCSystem and PABCSystem_implementation______),
// which no package registry serves. It holds only the members that the project's code calls,
// written from those callers, each doing the real work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PABCSystem
{
	public static class PABCSystem
	{
		public static T[] ArrFill<T>(int n, T x)
		{
			var res = new T[n];
			Array.Fill(res, x);
			return res;
		}

		public static IEnumerable<T> Seq<T>(params T[] a) => a;

		public static int Min(int a, int b) => Math.Min(a, b);

		public static int Max(int a, int b) => Math.Max(a, b);

		/// <summary>Завершает программу</summary>
		public static void Halt() => Environment.Exit(0);

		public static void Sleep(int ms) => System.Threading.Thread.Sleep(ms);

		/// <summary>Случайное число из [0,1)</summary>
		public static double Random() => System.Random.Shared.NextDouble();

		/// <summary>Встроенный ресурс с этим именем из вызывающей сборки</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Stream GetResourceStream(string name) => Assembly.GetCallingAssembly().GetManifestResourceStream(name);

		public static bool TryStrToFloat(string s, ref double res) =>
			double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out res);

		public static bool __TypeCheckAndAssignForIsMatch<T>(object o, ref T res)
		{
			if (!(o is T t)) return false;
			res = t;
			return true;
		}

		public static void Swap<T>(ref T a, ref T b) => (a, b) = (b, a);
	}
}

namespace PABCSystem_implementation______
{
	public static class PABCSystem_implementation______
	{
		public static string JoinIntoString<T>(this IEnumerable<T> a, string delim) => string.Join(delim, a);

		public static string JoinIntoString<T>(this IEnumerable<T> a) => string.Join("", a);

		public static IEnumerable<Tuple<T1, T2>> ZipTuple<T1, T2>(this IEnumerable<T1> a, IEnumerable<T2> b) => a.Zip(b, Tuple.Create);

		public static IEnumerable<Tuple<int, T>> Numerate<T>(this IEnumerable<T> a, int from) => a.Select((x, i) => Tuple.Create(from + i, x));

		/// <summary>Удаляет из строки все вхождения данных строк</summary>
		public static string Remove(this string s, params string[] what)
		{
			foreach (var w in what)
				s = s.Replace(w, "");
			return s;
		}

		public static TR[] ConvertAll<T, TR>(T[] a, Func<T, TR> f) => Array.ConvertAll(a, new Converter<T, TR>(f));

		public static bool IsDigit(char c) => char.IsDigit(c);

		public static bool IsLetter(char c) => char.IsLetter(c);

		public static char ToLower(char c) => char.ToLower(c);

		public static int IndexOf<T>(T[] a, T x) => Array.IndexOf(a, x);

		public static HashSet<T> ToHashSet<T>(IEnumerable<T> a) => new HashSet<T>(a);

		public static void Deconstruct<T>(T x, ref T res) => res = x;
	}
}
