// Stand-in for the host CAD's API: marks drawn over 3D objects in the view. The stand-in draws
// nothing; Shown keeps what the view would show.
using System.Collections.Generic;

namespace TFlex.Model.Model3D.Visual
{
    public class MarkManager
    {
        public enum Style
        {
            Glowing,
            Blinking
        }

        private readonly List<KeyValuePair<Object3D, Style>> _marks = new List<KeyValuePair<Object3D, Style>>();

        /// <summary>The marks of all managers, in the order they were added.</summary>
        public static List<KeyValuePair<Object3D, Style>> Shown { get; } = new List<KeyValuePair<Object3D, Style>>();

        public void Add(IEnumerable<KeyValuePair<Object3D, Style>> marks)
        {
            foreach (var mark in marks)
            {
                _marks.Add(mark);
                Shown.Add(mark);
            }
        }

        public void Remove()
        {
            _marks.ForEach(x => Shown.Remove(x));
            _marks.Clear();
        }
    }
}
