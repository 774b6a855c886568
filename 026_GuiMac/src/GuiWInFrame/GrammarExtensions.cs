/*
 * Extension methods that walk the WPF logical tree depth-first, yielding each node before its
 * children, and filter the result to the paragraphs of a flow document or the inlines of a
 * paragraph. Enumeration is lazy and recursive, and a null root yields nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace GuiWInFrame
{
    public static class GrammarExtensions
    {
        public static IEnumerable<Paragraph> Paragraphs(this FlowDocument doc)
        {
            return doc.Descendants().OfType<Paragraph>();
        }

        public static IEnumerable<Inline> Inlines(this Paragraph para)
        {
            // Nested inlines are included too, such as runs inside a Bold.
            return para.Descendants().OfType<Inline>();
        }
    }

    public static class DependencyObjectExtensions
    {
        public static IEnumerable<DependencyObject> Descendants(this DependencyObject root)
        {
            if (root == null) yield break;
            yield return root;
            foreach (var i in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
            foreach (var o in i.Descendants())
                yield return o;
        }
    }
}
