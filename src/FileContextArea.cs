using System.Linq;
using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Базовый класс для областей контекста
    /// </summary>
    public abstract class FileContextArea
    {
        /// <summary>
        /// Имя для отладки
        /// </summary>
        public string debug_name = "";
        public FileContextArea() { }
        /// <summary>
        /// Получить список подобластей. Если подобластей не имеется, то будет возвращен список из самой области.
        /// </summary>
        /// <returns></returns>
        public abstract IList<FileContextArea> GetSubAreas();
    }

    /// <summary>
    /// Простая область контекста, которая определяется именем файла и одним диапазоном строк из него. + по усмотрению задает выражения в начале и в конце
    /// </summary>
    public sealed class SimpleFileContextArea: FileContextArea
    {
        /// <summary>
        /// Имя файла, в котором содержится область контекста
        /// </summary>
        public string fname = "";
        /// <summary>
        /// Первая строка области
        /// </summary>
        public int StartLine;
        /// <summary>
        /// Последняя строка области
        /// </summary>
        public int EndLine;
        /// <summary>
        /// Блок, к которому принадлежит выражение
        /// </summary>
        public StmBlock Block;
        /// <summary>
        /// Выражение, оставшееся с левой стороны объединенной области до данного блока (например, a+b+c == a{+b+c})
        /// </summary>
        public int left = 0;
        /// <summary>
        /// Выражение, находившееся в начальном или конечном выражении. Если null, то с соответствующей стороны выражение отсутствует. Если не null, то должно содержать ровно одно выражение
        /// </summary>
        public ExprContextArea ExprContext;
        protected internal SimpleFileContextArea() { }
        /// <summary>
        /// Полностью объявление полей. 
        /// </summary>
        public SimpleFileContextArea(string fname, int l1, int l2, StmBlock bl, int left = 0, ExprContextArea ExprContext = null, string debug_name = "") { this.fname = fname; this.StartLine = l1; this.EndLine = l2; this.Block = bl; this.left = left; this.ExprContext = ExprContext; this.debug_name = debug_name; }
        /// <summary>
        /// Получить список подобластей. Для SimpleFileArea список будет состоять из единственного элемента - данной области.
        /// </summary>
        /// <returns></returns>
        public override IList<FileContextArea> GetSubAreas()
        {
            // Returning itself is what lets GetAllSimpleAreas stop recursing at simple areas.
            return new FileContextArea[] { this };
        }

        /// <summary>
        /// Получить последовательность, состоящую из всех простых областей данной области (если данная область - простая, то ей самой).
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<SimpleFileContextArea> GetAllSimpleAreas(FileContextArea a)
        {
            // Complex areas are flattened recursively, so nested complex areas yield their simple
            // leaves in order.
            return a.GetSubAreas().SelectMany(x=> {
                if (x is SimpleFileContextArea) return PABCSystem.PABCSystem.Seq(x as SimpleFileContextArea);
                else return GetAllSimpleAreas(x);
            });
        }

        /// <summary>
        /// Попробовать объединить две простые контекстные области, если они являются смежными (начинаются с одной и той же строки, заминающейся на единицу позже окончания другой; или начинаются с той же строки, заканчивающейся на единицу раньше другой)
        /// </summary>
        /// <returns></returns>
        public static bool TryCombine(ref SimpleFileContextArea a1, SimpleFileContextArea a2)
        {
            // Merging requires the same file and block and no partial expression on either side
            // (left 0, ExprContext null). The line test accepts overlap or adjacency by one line:
            // a1 = 3..5 and a2 = 6..8 pass because 5 >= 6 - 1, giving 3..8.
            var f = a1.fname == a2.fname && a1.Block == a2.Block && a1.left==0 && a2.left == 0 && a1.ExprContext==null && a2.ExprContext == null && 
                (
                (a1.StartLine >= a2.StartLine - 1 && a1.StartLine <= a2.EndLine + 1)
                ||
                (a1.EndLine >= a2.StartLine - 1 && a1.EndLine <= a2.EndLine + 1)
                ||
                (a2.StartLine >= a1.StartLine - 1 && a2.StartLine <= a1.EndLine + 1)
                );
            if (f)
            {
                // a1 is replaced by a new object rather than changed in place, so areas referenced
                // elsewhere stay as they were. Non-empty debug names are joined with "+", so "a"
                // and "b" give "a+b".
                a1 = new SimpleFileContextArea(a1.fname, PABCSystem.PABCSystem.Min(a1.StartLine,a2.StartLine), PABCSystem.PABCSystem.Max(a1.EndLine,a2.EndLine), a1.Block, 0, null, new[] { a1.debug_name, a2.debug_name }.Where(a => a != "").JoinIntoString("+"));
            }
            return f;
        }
    }

    /// <summary>
    /// Сложная область контекста, которая определяется именами файлов и диапазонами строк из них. + По усмотрению задает выражения в начале и в конце.  
    /// </summary>
    public sealed class ComplexFileContextArea: FileContextArea
    {
        /// <summary>
        /// Список простых областей, содержащихся в данной области
        /// </summary>
        public IList<FileContextArea> SubAreas = null;
        public ComplexFileContextArea() { }
        /// <summary>
        /// Получить список подобластей. В просто объекта ComplexFileContextArea должна вернуть список SubAreas. Если же объект является наследником данного класса, то может вернуть любой список, состоящий из любых объектов, являющихся наследниками FileContextArea
        /// </summary>
        /// <returns></returns>
        public override IList<FileContextArea> GetSubAreas()
        {
            // Returns null when SubAreas was never set.
            return SubAreas;
        }

        /// <summary>
        /// Объединить несколько областей. Если в списке одна область, то она же и возвращается, допиливается описанием. Иначе возвращается сложная область.
        /// </summary>
        public static FileContextArea Combine(string debug_name, params FileContextArea[] a)
        {
            FileContextArea res;
            // Merging works on copies, so the caller's areas are never altered. The copies start
            // with an empty debug_name.
            var aas = a.SelectMany(SimpleFileContextArea.GetAllSimpleAreas).Select(x => new SimpleFileContextArea(x.fname, x.StartLine, x.EndLine, x.Block, x.left, x.ExprContext)).ToList();
            aas.ForEach(x=>x.debug_name="");
            while (MergeOnePass(aas)) ;
            //Теперь выход если остался один элемент списка - возвращаем его же. Или возвращаем ComplexContextArea
            if (aas.Count == 1)
            {
                // A single remaining simple area is returned itself, renamed to debug_name. An
                // empty input gives a ComplexFileContextArea with no sub-areas.
                res = aas[0];
                res.debug_name = debug_name;
            }
            else res = new ComplexFileContextArea { 
                SubAreas = aas.ConvertAll<FileContextArea>(x=>x),
                debug_name = debug_name
            };
            return res;
        }
        /// <summary>
        /// Вариант с использованием debug_name, складывающимся из названий аргументов
        /// </summary>
        public static FileContextArea Combine(params FileContextArea[] a)
        {
            // Empty debug names are skipped, so areas named "x", "" and "y" give "x+y".
            return Combine(a.Select(x=>x.debug_name).Where(x=> x!="" ).JoinIntoString("+"), a);
        }

        /// <summary>
        /// Объединить две области, если это возможно. 
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static bool MergeOnePass(List<SimpleFileContextArea> a)
        {
            // A single area has nothing to merge with. An empty list also returns false, because
            // neither loop runs.
            if (a.Count == 1)
            {
                return false;
            }
            //Перебор пар идет с конца списка к началу
            for (int i = a.Count - 2; i >= 0; i--)
            {
                for (int j = a.Count - 1; j > i; j--)
                {
                    var a1 = a[i];
                    // Only one merge happens per call, since RemoveAt shifts the indices. The
                    // caller repeats the pass until it returns false, and each success removes one
                    // element, so the repetition ends.
                    if (SimpleFileContextArea.TryCombine(ref a1, a[j]))
                    {
                        a[i] = a1;
                        a.RemoveAt(j);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
