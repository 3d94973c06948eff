/*
 * Provides argument checks that throw ArgumentNullException or ArgumentOutOfRangeException,
 * stack-walking tests that report which type or assembly called the method using them, and a
 * strong-name check through mscoree. Each stack test skips its own frame, then FindCaller passes
 * over any remaining Guard frames to reach the root, the method that asked. It then passes over
 * frames where the root calls itself, to reach the first outside caller. If no caller can be
 * found, the tests return false.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;


namespace Zenvatra.MatrixLibrary.Licensing
{
	internal class Guard
	{
		/// <summary>
		/// Used only by IsStrongNameValid.
		/// </summary>
		[DllImport("mscoree", CharSet = CharSet.Unicode)]
		private static extern int StrongNameSignatureVerification([In]string path, [In]int inFlags, out int outFlags);		
		/// <summary>
		/// Only static members are used, so instances are never created.
		/// </summary>
		private Guard() { }


		public static void ThrowIfNull(object value, string name, string details)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name, details);
			}
		}


		public static void ThrowIfNull(object value, string name)
		{
			ThrowIfNull(value, name, null);
		}


		/// <summary>
		/// An empty string also throws ArgumentNullException, not ArgumentException.
		/// </summary>
		public static void ThrowIfNullOrEmpty(string value, string name, string details)
		{
			if (value == null || value.Length == 0)
			{
				throw new ArgumentNullException(name, details);
			}
		}


		public static void ThrowIfNullOrEmpty(string value, string name)
		{
			ThrowIfNullOrEmpty(value, name, null);
		}


		/// <summary>
		/// Equality fails here: value 0 with minValue 0 throws.
		/// </summary>
		public static void ThrowIfNotGreaterThan(int value, int minValue, string name)
		{
			if (!(value > minValue))
			{
				throw new ArgumentOutOfRangeException(name, value, null);
			}
		}


		/// <summary>
		/// Equality passes here: value 0 with minValue 0 does not throw.
		/// </summary>
		public static void ThrowIfLessThan(int value, int minValue, string name)
		{
			if (!(value >= minValue))
			{
				throw new ArgumentOutOfRangeException(name, value, null);
			}
		}


		/// <summary>
		/// Equality fails, as in an index check: value 5 with maxValue 5 throws.
		/// </summary>
		public static void ThrowIfAtLeast(int value, int maxValue, string name)
		{
			if (!(value < maxValue))
			{
				throw new ArgumentOutOfRangeException(name, value, null);
			}
		}


		public static void ThrowIfGreaterThan(int value, int maxValue, string name)
		{
			if (!(value <= maxValue))
			{
				throw new ArgumentOutOfRangeException(name, value, null);
			}
		}


		public static bool IsCalledByType(Type type)
		{
			StackTrace trace;
			MethodBase frame;
			MethodBase root;

			// Skipping one frame drops this method, so the root found next is whoever asked.
			trace = new StackTrace(1);

			frame = FindCaller(trace, out root);

			if (root == null ||
				root.DeclaringType == null ||
				frame == null ||
				frame.DeclaringType == null)
			{
				return false;
			}

			// True when the caller's declaring type is the given type, derives from it, or
			// implements it.
			return type.IsAssignableFrom(frame.DeclaringType);
		}


		public static bool IsCalledByDeclaringType()
		{
			StackTrace trace;
			MethodBase frame;
			MethodBase root;

			trace = new StackTrace(1);

			frame = FindCaller(trace, out root);

			if (root == null ||
				root.DeclaringType == null ||
				frame == null ||
				frame.DeclaringType == null)
			{
				return false;
			}

			// True when the caller lives in the root's own type or a subclass of it.
			return root.DeclaringType.IsAssignableFrom(frame.DeclaringType);
		}


		public static bool IsCalledFromAssembly(Assembly asm)
		{
			StackTrace trace;
			MethodBase frame;
			MethodBase root;

			trace = new StackTrace(1);

			frame = FindCaller(trace, out root);

			if (root == null || root.DeclaringType == null || frame == null || frame.DeclaringType == null)
			{
				return false;
			}

			// Compared by reference, using the caller's reflected type.
			if (asm != frame.ReflectedType.Assembly)
			{
				return false;
			}

			return true;
		}


		public static bool IsCalledFromCallingAssembly()
		{
			// GetCallingAssembly here yields the root's assembly, so this asks whether the root
			// was called from its own assembly.
			return IsCalledFromAssembly(Assembly.GetCallingAssembly());
		}


		private static MethodBase FindCaller(StackTrace trace, out MethodBase root)
		{

			MethodBase frame;
			int i;
			int l;
			StackFrame sf;
			ParameterInfo[] fparams;
			ParameterInfo[] rparams;

			i = 0;
			root = null;
			sf = null;

			// find the caller root
			// (it may start with some system calls we should ignore)

			for (; i < trace.FrameCount; i++)
			{
				sf = trace.GetFrame(i);

				if (sf == null)
				{
					return null;
				}

				root = sf.GetMethod();

				if (root == null || root.DeclaringType == null)
				{
					return null;
				}

				// The first frame outside Guard is the root; Guard frames clear root, so a trace
				// made only of Guard frames returns null.
				if (root.DeclaringType != typeof(Guard))
				{
					break;
				}

				root = null;
			}

			if (root == null)
			{
				return null;
			}


			// find the caller
			// (it may call from a static initializer too)

			for (i++; i < trace.FrameCount; i++)
			{
				sf = trace.GetFrame(i);

				if (sf == null)
				{
					return null;
				}

				frame = sf.GetMethod();

				if (frame == null || frame.DeclaringType == null)
				{
					return null;
				}

				// A different type or name means a genuine outside caller.
				if (root.DeclaringType != frame.DeclaringType ||
					root.Name != frame.Name)
				{
					return frame;
				}

				// same call... try to match parameters

				if (root.IsConstructor)
				{
					if (frame.IsConstructor)
					{
						continue;
					}

					return frame;
				}

				if (frame.IsConstructor)
				{
					return frame;
				}

				MethodInfo rframe = root as MethodInfo;
				MethodInfo fframe = frame as MethodInfo;

				rparams = rframe.GetParameters();
				fparams = fframe.GetParameters();

				if (rparams == null && fparams == null)
				{
					// they are both the same method... (because declaring types, names
					// and parameters match)

					return frame;
				}

				if (fparams != null)
				{
					if (rparams == null)
					{
						// the root has no parameters... we are in a different method (overload)

						return frame;
					}

					// compare the parameter types one by one

					for (l = 0; l < fparams.Length; l++)
					{
						if (l >= rparams.Length)
						{
							break;
						}
						if (rparams[l].ParameterType != fparams[l].ParameterType)
						{
							return frame;
						}
					}
				}
			}

			// Running out of frames gives null, which makes every Is* test return false.
			return null;
		}


		public static bool IsStrongNameValid(string path)
		{
			int outFlags;

			// The return value is ignored; only outFlags decides the result.
			StrongNameSignatureVerification(path, 1, out outFlags);

			return outFlags == 1;
		}


	}
}
