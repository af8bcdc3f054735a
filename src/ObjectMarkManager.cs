/*
 * Keeps two lists of object ids, highlighted and selected, and turns them into visual marks on
 * demand. Highlight and Select only edit the lists. Nothing appears until UpdateStyles rebuilds
 * the MarkManager from the current document, so callers must call it after changing state.
 * Selection takes precedence: selecting removes an id from the highlighted list, and highlighting
 * an already selected id is ignored. Dispose removes the current marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TFlex.Model;
using TFlex.Model.Model3D;
using TFlex.Model.Model3D.Visual;

namespace WELBETOR.Plugins.Intergration
{
    public class ObjectMarkManager : IDisposable
    {
        public MarkManager.Style HighlightedStyle { get; set; } = MarkManager.Style.Glowing;
        public MarkManager.Style SelectedStyle { get; set; } = MarkManager.Style.Blinking;
        public void Highlight(Object3D obj, bool distinct = true)
        {
            var id = (uint) obj.ObjectId;
            Highlight(id, distinct);
        }

        private void Highlight(uint id, bool distinct)
        {
            //если объект уже подсвечен, то его не надо подсвечивать повторно.
            if(_highlighted.Contains(id)) return;
            //если объект уже выделен, то подсвечивать не надо
            if(_selected.Contains(id)) return;

            // By default a new highlight replaces all earlier ones; passing false lets highlights
            // accumulate.
            if (distinct)
            {
                _highlighted.Clear();
            }
            _highlighted.Add(id);

        }

        public void Select(Object3D obj, bool distinct = false)
        {
            var id = (uint)obj.ObjectId;
            Select(id, distinct);
        }

        public void Select(uint id, bool distinct = false)
        {
            //если объект уже подсвечивается, то его не надо подсвечивать, а его нужно отметить, как выделенный.
            if (_highlighted.Contains(id))
            {
                _highlighted.Remove(id);
            }

            //если объект уже выделен, то его не нужно выделять
            if (_selected.Contains(id)) return;

            if (distinct)
            {
                _selected.Clear();
            }

            _selected.Add(id);

        }

        public void DeHighlightAll()
        {
            _highlighted.Clear();
        }

        public void DeselectAll()
        {
            _selected.Clear();
        }

        public void UpdateStyles(TFlex.Model.Document doc)
        {
            // Old marks are removed and a fresh manager is built on every call, so the marks shown
            // always match the two lists.
            _manager.Remove();
            _manager = new MarkManager();

            // Ids that no longer resolve to a 3D object in doc are skipped but stay in the lists.
            var destHighlighted = _highlighted.Select(x => doc.GetObjectById((ObjectId)x)).Where(x => x != null && x is Object3D).Cast<Object3D>();
            var destSelected = _selected.Select(x => doc.GetObjectById((ObjectId)x)).Where(x => x != null && x is Object3D).Cast<Object3D>();


            var highlightedMarks = destHighlighted.Select(x => new KeyValuePair<Object3D, MarkManager.Style>(x, HighlightedStyle));
            var selectedMarks = destSelected.Select(x => new KeyValuePair<Object3D, MarkManager.Style>(x, SelectedStyle));

            // Highlighted marks come first, then selected ones; no id is in both lists, because
            // Select removes it from the highlighted list and Highlight ignores selected ids.
            var marks = highlightedMarks.ToList();
            marks.AddRange(selectedMarks);
                


            _manager.Add(marks);
        }

        public void Dispose()
        {
            _manager.Remove();
        }

        private MarkManager _manager = new MarkManager();
        private List<uint> _highlighted = new List<uint>();
        private List<uint> _selected = new List<uint>();
    }
}
