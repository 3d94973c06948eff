using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Resources;
using System.Diagnostics;
using System.Xml;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;

namespace Zenvatra.MatrixLibrary.Licensing
{
    #region ResourceResolver

    /// <summary>
    /// Resolves resource strings for objects and controls.
    /// </summary>
    internal sealed class ResourceResolver
    {
        private string m_resourceName;
        private Hashtable _asmResourceManager = new Hashtable();

        /// <summary>
        /// Constructor for the object
        /// </summary>
        public ResourceResolver()
        {
        }

        /// <summary>
        /// Constructor that specifies the resource name
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource that holds the resources of the
        /// assembly this object applies to.
        /// </param>
        public ResourceResolver(string resourceName)
        {
            m_resourceName = resourceName;
        }

        /// <summary>
        /// Name of the resource that holds the resources of the assembly
        /// </summary>
        public string ResourceName
        {
            get { return m_resourceName; }
        }

        /// <summary>
        /// Retrieves a localized resource by name.
        /// </summary>
        /// <param name="name">Name of the string resource as it appears in the resx</param>
        /// <param name="inherit">Check in calling assemblies and their calling parents for a resource that exists with the resource name</param>
        /// <param name="args">String formatting arguments</param>
        public string Translate(string name, bool inherit, params object[] args)
        {
            if (name == null)
                return null;

            Guard.ThrowIfNull(this.m_resourceName, "this.ResourceName");
            if (name == null)
                throw new ArgumentNullException("name");

            // strip off the leading # sign if any
            if (name.Length > 0 && name[0] == '#')
                name = name.Substring(1);

            Assembly asm;
            ResourceManager resManager = null;
            // Skipping one frame drops Translate itself, so frames[0] is the method that called
            // it.
            StackTrace st = new StackTrace(1, false);
            StackFrame[] frames = st.GetFrames();

            int lastFrame;
            // With inherit every frame on the stack is searched; without it only the immediate
            // caller's assembly is searched.
            if (inherit)
                lastFrame = st.FrameCount;
            else
                lastFrame = 1;

            string exeAsmName;

            Assembly executingAssembly = GetCallingFrame(frames, 0);
            exeAsmName = GetAssemblyName(executingAssembly);

            string oldValue;
            oldValue = name;

            ArrayList processedAsms = new ArrayList();

            // Frames are walked from the outermost caller inward, so a resource in an assembly
            // higher up the call chain takes precedence over one in the immediate caller.
            for (int i = lastFrame - 1; i >= 0; i--)
            {
                asm = null;
                asm = GetCallingFrame(frames, i);

                if (asm == null)
                    continue;

                // An assembly can appear in many frames; each is searched at most once per call.
                if (processedAsms.Contains(asm.GetHashCode()))
                    continue;  // circular reference - already processed

                processedAsms.Add(asm.GetHashCode());

                string fullName = asm.FullName;
                // Framework assemblies and dynamic assemblies are never searched for resources.
                if (asm != null && !(asm is AssemblyBuilder) &&
                    !fullName.StartsWith("mscorlib") &&
                    !fullName.StartsWith("System") &&
                    !fullName.StartsWith("Microsoft.") &&
                    !fullName.StartsWith("vshost"))
                {
                    Object found = _asmResourceManager[asm.GetHashCode()];

                    // The cache holds either a ResourceManager or a plain object marking an
                    // assembly already known to have no matching resource.
                    if (found == null)
                    {
                        // Lookup order: the configured resource name, then the immediate caller's
                        // short assembly name, then this assembly's own short name.
                        resManager = GetResourceManager(m_resourceName, asm);
                        if (resManager == null && executingAssembly != null && executingAssembly != asm)
                            resManager = GetResourceManager(exeAsmName, asm);

                        if (resManager == null)
                            resManager = GetResourceManager(GetAssemblyName(asm), asm);

                        if (resManager == null)
                        {
                            // Caches the miss so later calls skip the manifest scan for this
                            // assembly.
                            _asmResourceManager[asm.GetHashCode()] = new object();
                            continue;
                        }
                    }
                    else
                    {
                        // Explicitly cached a not found - we know it won't succeed
                        resManager = found as ResourceManager;
                        if (resManager == null)
                            continue;
                    }

                    // Any failure reading the string moves on to the next assembly rather than
                    // failing the whole lookup.
                    try
                    {
                        oldValue = resManager.GetString(name);
                    }
                    catch (FileNotFoundException)
                    {
                        continue;   // try parent assembly
                    }
                    catch (MissingManifestResourceException)
                    {
                        continue;   // try parent assembly
                    }
                    catch
                    {
                        continue;   // try parent assembly
                    }


                    // Just return the value from one level up.
                    // If already at the main assembly we're done
                    // looking and return 
                    if (oldValue != name && oldValue != null)
                    {
                        if (args == null || args.Length == 0)
                            return oldValue;
                        else
                            return String.Format(oldValue, args);
                    }
                }
            }
            // On a miss the key is returned without its leading '#'.
            return name;
        }

        private static string GetAssemblyName(Assembly asm)
        {
            string sAsm = asm.FullName;
            sAsm = sAsm.Substring(0, sAsm.IndexOf(',')).Trim();
            return sAsm.Replace(' ', '_');
        }

        /// <summary>
        /// Returns null instead of throwing for an out-of-range index or a frame with no method or
        /// declaring type.
        /// </summary>
        static private Assembly GetCallingFrame(StackFrame[] frames, int index)
        {
            Assembly asm = null;
            try
            {
                MethodBase mb;
                StackFrame sf = frames[index];
                mb = sf.GetMethod();
                asm = mb.DeclaringType.Assembly;
            }
            catch { ;}

            return asm;
        }

        static private Assembly GetCallingFrame(StackFrame[] frames, ref int index)
        {
            Assembly asm = null;
            Assembly executingAsm = System.Reflection.Assembly.GetExecutingAssembly();

            while (index < frames.Length)
            {
                asm = GetCallingFrame(frames, index);

                // Our own assembly not allowed - skip it
                if (asm == null || asm == executingAsm)
                {
                    index++;
                    continue;
                }

                return asm;
            }

            // Couldn't find anything
            return null;
        }



        private ResourceManager GetResourceManager(string resourceName, Assembly asm)
        {
            ResourceManager resMan = null;

            string[] names = asm.GetManifestResourceNames();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                // 10 is the length of ".resources". The key must match, ignoring case, the
                // characters just before those last ten, e.g. "Zenvatra.Foo.Strings.resources"
                // matches "Strings" with base name "Zenvatra.Foo.Strings". It is a suffix match,
                // and the first matching manifest entry wins.
                if (name.Length - 10 >= resourceName.Length &&
                    String.Compare(name, name.Length - resourceName.Length - 10, resourceName,
                                    0, resourceName.Length, true) == 0)
                {
                    // found it in the manifest
                    string resMgrBaseName;

                    resMgrBaseName = name.Substring(0, name.Length - 10);
                    resMan = new ResourceManager(resMgrBaseName, asm);

                    // cache me
                    _asmResourceManager[asm.GetHashCode()] = resMan;

                    break;
                }
            }
            return resMan;
        }



        /// <summary>
        /// One liner to translate the resource value for an object.
        /// This routine searches all properties that start with # 
        /// and replaces them with resource values by the name after the
        /// leading # sign. 
        /// </summary>
        /// <param name="root">Pass in an object that has properties to assign. Properties must be settable and readable.</param>
        /// <param name="inherit">Resources from calling assemblies can be used if a resource can't be found in the current assembly</param>
        /// <param name="includeChildren">Determines whether we look into properties that are non-value types of the object.</param>
        /// <param name="args">String.Formatting template parameters (ie. {0}.)</param>
        public void TranslateTree(object root, bool inherit, bool includeChildren, params object[] args)
        {
            ArrayList stack = new ArrayList();
            this.TranslateTree(root, inherit, includeChildren, stack, null, args);
        }

        private void TranslateTree(object root, bool inherit, bool includeChildren, ArrayList stack, string childType, object[] args)
        {
            // The list only grows, so it acts as a visited set. Contains uses Equals, so an object
            // equal to one already visited is also skipped.
            if (root == null || stack.Contains(root))
                return;

            stack.Add(root);

            string resName, resValue;
            {
                Type objectType = root.GetType();
                MemberInfo[] mis = objectType.GetMembers(BindingFlags.Public | BindingFlags.Instance |
                                                BindingFlags.GetProperty | BindingFlags.GetField);

                // Empty index argument list for reading and writing non-indexed properties.
                object[] users = new object[0];

                foreach (MemberInfo mi in mis)
                {
                    PropertyInfo pi = mi as PropertyInfo;
                    if (pi != null)
                    {
                        // Assign the value to the property in the object
                        if (pi.PropertyType == typeof(string) && pi.CanWrite && pi.CanRead && pi.GetIndexParameters().Length == 0)
                        {
                            resValue = pi.GetValue(root, users) as string;
                            // A lone "#" is not a key; the value needs at least one character
                            // after it.
                            if (resValue != null && resValue.Length > 1 && resValue[0] == '#')
                            {
                                resName = resValue.Substring(1);
                                resValue = this.Translate(resName, inherit, args);
                                // Translate returns the bare key on a miss, so the original "#key"
                                // text stays in place when no resource exists.
                                if (resValue != resName)
                                    pi.SetValue(root, resValue, users);
                            }
                        }
                    }
                    else
                    {
                        FieldInfo fi = mi as FieldInfo;
                        if (fi != null && fi.FieldType == typeof(string))
                        {
                            resValue = fi.GetValue(root) as string;
                            if (resValue != null && resValue.Length > 1 && resValue[0] == '#')
                            {
                                resName = resValue.Substring(1);
                                resValue = this.Translate(resName, inherit, args);
                                if (resValue != resName)
                                    fi.SetValue(root, resValue);
                            }
                        }
                    }
                }

                // Children are visited only after every string member of this object has been
                // handled.
                if (includeChildren)
                {
                    PropertyInfo pi;
                    FieldInfo fi;

                    foreach (MemberInfo mi in mis)
                    {
                        pi = mi as PropertyInfo;
                        if (pi != null && pi.CanRead)
                        {
                            // Ignore simple property types
                            if (pi.PropertyType.IsValueType || pi.PropertyType == typeof(string))
                                continue;

                            // Complex object we want to look at
                            try
                            {
                                object child = pi.GetValue(root, users);
                                // Descendants are always walked with includeChildren set, whatever
                                // the caller passed.
                                TranslateChild(inherit, stack, childType, args, child);
                            }
                            catch { }
                        }

                        fi = mi as FieldInfo;
                        if (fi != null && !fi.FieldType.IsValueType && fi.FieldType != typeof(string))
                        {
                            // Complex object we want to look at
                            try
                            {
                                object child = fi.GetValue(root);
                                TranslateChild(inherit, stack, childType, args, child);
                            }
                            catch { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A collection is not translated itself; each of its elements is walked instead.
        /// </summary>
        private void TranslateChild(bool inherit, ArrayList stack, string childType, object[] args, object child)
        {
            if (child is IEnumerable)
            {
                IEnumerable lchild = child as IEnumerable;
                var objEnumerator = lchild.GetEnumerator();
                try
                {
                    while (objEnumerator.MoveNext())
                    {
                        var element = objEnumerator.Current;

                        if (child != null)
                        {
                            // if we filter for a specific child type (string) make sure we match only that type
                            if (childType == null || ResourceResolver.IsOfType(child.GetType(), childType))
                                this.TranslateTree(element, inherit, true, stack, childType, args);
                        }
                    }
                }
                finally
                {
                    // The non-generic enumerator pattern does not dispose automatically, so it is
                    // done here.
                    var disposable = objEnumerator as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
            }
            else
            {
                if (child != null)
                {
                    // if we filter for a specific child type (string) make sure we match only that type
                    if (childType == null || ResourceResolver.IsOfType(child.GetType(), childType))
                        this.TranslateTree(child, inherit, true, stack, childType, args);
                }
            }
        }

        /// <summary>
        /// Compares simple type names up the base-type chain, stopping before object, e.g. a Button
        /// matches "Control" but nothing matches "Object" except object itself.
        /// </summary>
        static private bool IsOfType(Type type, string stringType)
        {
            while (type != null)
            {
                if (type.Name == stringType)
                    return true;

                type = type.BaseType;
                if (type == typeof(object))
                    break;
            }

            return false;
        }

        /// <summary>
        /// Updates controls on a form to using resources for captions and labels
        /// Looks for Text property values that are prefixed with a #
        /// and replaces them with resource references by name.
        /// </summary>
        /// <param name="root">Form or Control to update</param>
        /// <param name="inherit">Determines whether resource is also looked up in callers</param>
        /// <param name="includeChildren">Set to update controls and subcontrols</param>
        /// <param name="args">for string.format replacement arguments</param>
        public void TranslateControlTree(Control root, bool inherit, bool includeChildren, params object[] args)
        {
            ArrayList stack = new ArrayList();
            this.TranslateControlTree(root, inherit, includeChildren, args, stack);
        }
        private void TranslateControlTree(Control root, bool inherit, bool includeChildren, object[] args, ArrayList stack)
        {
            if (root == null || stack.Contains(root))
                return;

            // Unlike TranslateTree, a missing resource still replaces the text, leaving the key
            // without its '#'.
            if (IsResourceKey(root.Text))
                root.Text = this.Translate(root.Text.Substring(1), inherit, args);

            // Shadow text is only translated for ActivationCodeBox controls.
            ActivationCodeBox codeBox = root as ActivationCodeBox;
            ShadowTextBoxBase shadowBox = codeBox;
            if (shadowBox != null && IsResourceKey(shadowBox.ShadowText))
                shadowBox.ShadowText = this.Translate(shadowBox.ShadowText.Substring(1), inherit, args);

            // Controls are recorded as visited only when children are walked; without
            // includeChildren no recursion happens anyway.
            if (includeChildren)
            {
                // --- must check to see controls that include themselves as children
                //     controls that loop are not in the children so if we end up here
                //     don't process - causes infinite recursion and looping
                stack.Add(root);
                foreach (Control ctl in root.Controls)
                {
                    this.TranslateControlTree(ctl, inherit, true, args, stack);
                }
            }
        }

        /// <summary>
        /// Checks to see if a string is a valid resource string.
        /// Valid resource string starts with a # sign followed by
        /// at least one character.
        /// </summary>
        /// <param name="name">Resource string (with leading #) to check</param>
        /// <returns>true or false</returns>
        static public bool IsResourceKey(string name)
        {
            if (name != null && name.Length > 1 && name[0] == '#')
                return true;

            return false;
        }

    }
    #endregion
}
