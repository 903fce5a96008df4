using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace QuadClient.Tests
{
    // Mono has no PresentationFramework/PresentationCore, so a class that names WPF types in its base, fields or in the
    // methods a test runs does not load there. When Mono asks for one of them, this hands it a dynamic assembly with the
    // WPF types and members those classes name (found by trying: a type the classes lay out with, a member the methods
    // a test runs call), empty, so nothing of WPF runs. A test class whose code needs it calls WpfShim.Init() in its
    // static constructor.
    internal static class WpfShim
    {
        // "assembly [struct ]type member ...": member "name(types)[:type]" a method (".ctor" a constructor) that does
        // nothing and returns the type's default, "Name:type" a property that keeps its value
        static readonly string[] types = {
            "PresentationCore struct System.Windows.Media.Color",
            "PresentationCore System.Windows.Media.Brush",
            "PresentationCore System.Windows.Media.SolidColorBrush .ctor(System.Windows.Media.Color)",
            "PresentationCore System.Windows.UIElement",
            "PresentationFramework System.Windows.Controls.Canvas",
            "PresentationFramework System.Windows.Controls.Panel get_Children():System.Windows.Controls.UIElementCollection",
            "PresentationFramework System.Windows.Controls.Grid",
            "PresentationFramework System.Windows.Controls.TextBlock Text:string",
            "PresentationFramework System.Windows.Controls.UIElementCollection Add(System.Windows.UIElement):int Remove(System.Windows.UIElement) Insert(int,System.Windows.UIElement)",
            "PresentationFramework System.Windows.Shapes.Shape set_StrokeThickness(double) set_Stroke(System.Windows.Media.Brush)",
            "PresentationFramework System.Windows.Shapes.Line set_X1(double) set_Y1(double) set_X2(double) set_Y2(double)",
            "PresentationFramework System.Windows.Media.Animation.Storyboard",
        };

        static readonly Dictionary<string, ModuleBuilder> modules = new Dictionary<string, ModuleBuilder>();
        static readonly Dictionary<string, Type> shim = new Dictionary<string, Type> {
            { "bool", typeof(bool) }, { "int", typeof(int) }, { "double", typeof(double) }, { "string", typeof(string) },
        };

        /// <summary>
        /// Calling this runs the static constructor, so the resolver is in place before a class
        /// naming WPF types is loaded.
        /// </summary>
        public static void Init() { }

        static WpfShim()
        {
            // AssemblyResolve is raised only when normal loading fails. Where the real WPF
            // assemblies load, this handler is never asked.
            AppDomain.CurrentDomain.AssemblyResolve += (_s, _e) => {
                string name = new AssemblyName(_e.Name).Name;
                // Returning null leaves every other assembly to the usual lookup and failure.
                if (name != "PresentationFramework" && name != "PresentationCore") return null;
                // The two assemblies are built together on the first request, because their types
                // name each other; for example, UIElementCollection.Add takes a UIElement. The
                // lock keeps concurrent requests from building twice.
                lock (modules)
                {
                    if (modules.Count == 0) Build();
                    return modules[name].Assembly;
                }
            };
        }

        static void Build()
        {
            foreach (string asm in new[] { "PresentationFramework", "PresentationCore" })
                modules[asm] = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(asm), AssemblyBuilderAccess.Run).DefineDynamicModule(asm);
            List<TypeBuilder> made = new List<TypeBuilder>();
            List<string[]> members = new List<string[]>();
            foreach (string spec in types)   // the types first, so that members may name any of them
            {
                List<string> words = spec.Split(' ').ToList();
                bool isStruct = words[1] == "struct";
                if (isStruct) words.RemoveAt(1);
                // A struct is a sealed subclass of ValueType and gets no constructor. A class gets
                // a public parameterless one whose body is only ret.
                TypeBuilder type = isStruct ? modules[words[0]].DefineType(words[1], TypeAttributes.Public | TypeAttributes.Sealed, typeof(ValueType))
                    : modules[words[0]].DefineType(words[1], TypeAttributes.Public);
                if (!isStruct) type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes).GetILGenerator().Emit(OpCodes.Ret);
                // Registering the builder under its full name lets the member specs use it as a
                // parameter or return type.
                shim[words[1]] = type;
                made.Add(type);
                members.Add(words.Skip(2).ToArray());
            }
            for (int i = 0; i < made.Count; i++)
                foreach (string member in members[i]) AddMember(made[i], member);
            // Types are created only after every member of every type has been defined.
            foreach (TypeBuilder type in made) type.CreateType();
        }

        static void AddMember(TypeBuilder _type, string _member)
        {
            int paren = _member.IndexOf('(');
            if (paren < 0)
            {
                string[] parts = _member.Split(':');
                // "Text:string" becomes a private field myText with get_Text and set_Text. Only
                // the accessor methods are defined, and those are what compiled callers call.
                FieldBuilder field = _type.DefineField("my" + parts[0], shim[parts[1]], FieldAttributes.Private);
                ILGenerator get = _type.DefineMethod("get_" + parts[0], MethodAttributes.Public, field.FieldType, Type.EmptyTypes).GetILGenerator();
                get.Emit(OpCodes.Ldarg_0); get.Emit(OpCodes.Ldfld, field); get.Emit(OpCodes.Ret);
                ILGenerator set = _type.DefineMethod("set_" + parts[0], MethodAttributes.Public, null, new[] { field.FieldType }).GetILGenerator();
                set.Emit(OpCodes.Ldarg_0); set.Emit(OpCodes.Ldarg_1); set.Emit(OpCodes.Stfld, field); set.Emit(OpCodes.Ret);
                return;
            }
            string name = _member.Substring(0, paren);
            int close = _member.IndexOf(')');
            // RemoveEmptyEntries turns "()" into no parameters. Parameter types are separated by
            // commas without spaces, because the spec itself is split on spaces.
            Type[] args = _member.Substring(paren + 1, close - paren - 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => shim[a]).ToArray();
            // close + 2 skips ")" and ":". For example, "Add(System.Windows.UIElement):int"
            // returns int, and a spec with nothing after ")" returns void.
            Type ret = close + 1 < _member.Length ? shim[_member.Substring(close + 2)] : typeof(void);
            ILGenerator body = name == ".ctor" ? _type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, args).GetILGenerator()
                : _type.DefineMethod(name, MethodAttributes.Public, ret, args).GetILGenerator();
            // The body loads an unassigned local of the return type, so the method returns that
            // type's default: 0, null or an empty struct.
            if (ret != typeof(void))
            {
                body.DeclareLocal(ret);
                body.Emit(OpCodes.Ldloc_0);
            }
            body.Emit(OpCodes.Ret);
        }
    }
}
