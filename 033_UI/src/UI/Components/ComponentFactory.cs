using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace dalnetix.UI.Components
{
    using Panel = System.Windows.Controls.Panel; // dalnetix.UI.Panel is a namespace
    /// <summary>
    /// An infrastructure to store styles and templates then execute them.
    /// </summary>
    /// <example>
    /// ComponentFactory.Store("Id", styleTemplateNode);
    /// var component = ComponentFactory.Create&lt;T&gt;("Id");
    /// </example>
    public static class ComponentFactory
    {
        /// <summary>
        /// Each entry is the serialized XML of one stored node. String ids are reduced to
        /// GetHashCode, so two strings with the same hash share one key.
        /// </summary>
        private static readonly IDictionary<int, byte[]> Contents = new Dictionary<int, byte[]>();
        
        /// <summary>
        /// Stores an element content to the ComponentFactory using a string key.
        /// </summary>
        /// <param name="id">A unique string to be the key.</param>
        /// <param name="node">A content to be stored.</param>
        public static void Store(string id, XmlReader node)
        {
            // An empty id is also rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(id)) {
                throw new ArgumentNullException("id");
            }

            Store(id.GetHashCode(), node);
        }

        /// <summary>
        /// Stores an element content to the ComponentFactory using a integer key.
        /// </summary>
        /// <param name="id">A unique integer to be the key.</param>
        /// <param name="node">A content to be stored.</param>
        public static void Store(int id, XmlReader node)
        {
            if (node == null) {
                throw new ArgumentNullException("node");
            }

            // The node is copied to bytes so that each Create can open a fresh XmlReader.
            // WriteNode advances the source reader past the node.
            using (var buffer = new MemoryStream())
            using (var writer = XmlWriter.Create(buffer)) {
                writer.WriteNode(node, false);
                writer.Flush();
                // Empty output is not stored. Add throws ArgumentException for an id that is
                // already stored, so each id can be stored only once.
                if (buffer.Length > 0) {
                    Contents.Add(id, buffer.ToArray());
                }
            }
        } 
        
        /// <summary>
        /// Creates a new element using XamlReader.Load from a stored content.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="id">An Id of a stored content.</param>
        /// <returns>Created element.</returns>
        /// <exception cref="ArgumentNullException" />
        public static T Create<T>(string id) where T : UIElement, new() {
            return Create<T>(id, null);
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load from a stored content and then add it in the selected panel.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="id">An Id of a stored content.</param>
        /// <param name="parent">An instance of the panel that receive the created element.</param>
        /// <returns>Created element.</returns>
        /// <exception cref="ArgumentNullException" />
        public static T Create<T>(string id, Panel parent) where T : UIElement, new() {
            return Create<T>(id, parent, -1);
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load from a stored content and then add it in the selected panel.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="id">An Id of a stored content.</param>
        /// <param name="parent">An instance of the panel that receive the created element.</param>
        /// <param name="index">A index if need to be inserted in specific position.</param>
        /// <returns>Created element.</returns>
        /// <exception cref="ArgumentNullException" />
        public static T Create<T>(string id, Panel parent, int index) where T : UIElement, new() {
            if (string.IsNullOrEmpty(id)) {
                throw new ArgumentNullException("id");
            }

            return Create<T>(id.GetHashCode(), parent, index);
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load from a stored content.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="id">An Id of a stored content.</param>
        /// <returns>Created element.</returns>
        public static T Create<T>(int id) where T : UIElement, new() {
            return Create<T>(id, null);
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load from a stored content and then add it in the selected panel.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="id">An Id of a stored content.</param>
        /// <param name="parent">An instance of the panel that receive the created element.</param>
        /// <returns>Created element.</returns>
        public static T Create<T>(int id, Panel parent) where T : UIElement, new() {
            return Create<T>(id, parent, -1);
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load from a stored content and then add it in the selected panel.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="id">An Id of a stored content.</param>
        /// <param name="parent">An instance of the panel that receive the created element.</param>
        /// <param name="index">A index if need to be inserted in specific position.</param>
        /// <returns>Created element.</returns>
        public static T Create<T>(int id, Panel parent, int index) where T : UIElement, new() {
            var result = default(T);

            // The indexer throws KeyNotFoundException for an id that was never stored, including
            // one whose content was empty.
            var content = Contents[id];
            if (content != null && content.Length > 0) {
                // Every call parses its own copy of the bytes, so each Create returns a new
                // element.
                using (var reader = XmlReader.Create(new MemoryStream(content))) {
                    result = Create<T>(reader, parent, index);
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="node">A node of ElementStyle or ElementTemplate.</param>
        /// <returns>Created element.</returns>
        /// <exception cref="ArgumentNullException" />
        public static T Create<T>(XmlReader node) where T : UIElement, new() {
            return Create<T>(node, null, -1);
        }

        /// <summary>
        /// Creates a new element using XamlReader.Load and then add it in the selected panel.
        /// </summary>
        /// <typeparam name="T">Specific type of the element. Must inherits UIElement and have default parameterless constructor.</typeparam>
        /// <param name="node">A node of ElementStyle or ElementTemplate.</param>
        /// <param name="parent">An instance of the panel that receive the created element.</param>
        /// <param name="index">A index if need to be inserted in specific position.</param>
        /// <returns>Created element.</returns>
        /// <exception cref="ArgumentNullException" />
        public static T Create<T>(XmlReader node, Panel parent, int index) where T : UIElement, new() {
            if (node == null) {
                throw new ArgumentNullException("node");
            }

            // When the XAML does not produce a T, a fresh new T() is used instead. The result is
            // never null.
            var result = XamlReader.Load(node) as T;
            if (result == null) {
                result = new T();
            }

            if (parent != null) {
                // An index outside 0..Count, including the default -1, appends. Count itself is a
                // valid insert position.
                if (index >= 0 && index <= parent.Children.Count) {
                    parent.Children.Insert(index, result);
                }
                else {
                    parent.Children.Add(result);
                }
            }

            return result;
        }

        /// <summary>
        /// Merge the node of <![CDATA[<Style />]]> or <![CDATA[<ControlTemplate />]]> into Application.Current.Resources.MergedDictionaries.
        /// </summary>
        /// <param name="node">A <![CDATA[<Style />]]> or <![CDATA[<ControlTemplate />]]> node.</param>
        public static void MergeStyle(XmlReader node) {
            // Anything other than a ResourceDictionary is rejected. A merged dictionary applies to
            // the whole application and needs Application.Current to exist.
            var content = XamlReader.Load(node) as ResourceDictionary;
            if (content != null) {
                Application.Current.Resources.MergedDictionaries.Add(content);
            }
            else {
                throw new InvalidCastException("Content is not a ResourceDictionary.");
            }
        }
    }
} 
