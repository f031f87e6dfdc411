using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Rennonor.Exceptions;

namespace Rennonor.Interop
{
	/// <summary>
	/// Wraps an object of the host's object model and reads its properties and calls its methods
	/// late-bound, by name and without regard to case, as IDispatch does. A property invoked as a
	/// method is read. The wrapped object is released on Dispose, where it is a COM object.
	/// </summary>
	public class COMObject : IDisposable
	{
		protected object comobj;

		public COMObject(object comobj)
		{
			this.comobj = comobj;
		}

		~COMObject()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (comobj != null && Marshal.IsComObject(comobj))
				Marshal.ReleaseComObject(comobj);
			comobj = null;
		}

		const BindingFlags Late = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;

		/// <summary>
		/// Reads a property. What the object throws is passed on as it is; a name it lacks throws
		/// PropertyException.
		/// </summary>
		private object Get(string name)
		{
			if (comobj == null)
				throw new PropertyException("no object to read " + name + " from");
			PropertyInfo property = comobj.GetType().GetProperty(name, Late);
			if (property == null)
				throw new PropertyException(comobj.GetType().Name + " has no property " + name);
			try
			{
				return property.GetValue(comobj, null);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public object Prop(string name)
		{
			return Prop(name, false);
		}

		/// <summary>Null on failure unless throwOnError.</summary>
		public object Prop(string name, bool throwOnError)
		{
			try
			{
				return Get(name);
			}
			catch (Exception)
			{
				if (throwOnError)
					throw;
				return null;
			}
		}

		/// <summary>defaultValue when the property fails or is null.</summary>
		public object Prop(string name, object defaultValue)
		{
			return Prop(name, false) ?? defaultValue;
		}

		/// <summary>Never null: empty on failure.</summary>
		public string StringProp(string name)
		{
			return StringProp(name, string.Empty);
		}

		/// <summary>Empty on failure unless throwOnError.</summary>
		public string StringProp(string name, bool throwOnError)
		{
			object value = Prop(name, throwOnError);
			return value == null ? string.Empty : value.ToString();
		}

		public string StringProp(string name, string defaultValue)
		{
			object value = Prop(name, false);
			return value == null ? defaultValue : value.ToString();
		}

		public bool BoolProp(string name, bool defaultValue)
		{
			object value = Prop(name, false);
			return value is bool ? (bool) value : defaultValue;
		}

		/// <summary>DateTime.MinValue on failure.</summary>
		public DateTime DateTimeProp(string name)
		{
			object value = Prop(name, false);
			return value is DateTime ? (DateTime) value : DateTime.MinValue;
		}

		/// <summary>Calls a method, or reads the property of that name; what it throws is passed on.</summary>
		public object Method(string name, params object[] args)
		{
			if (comobj == null)
				throw new PropertyException("no object to call " + name + " on");
			if (comobj.GetType().GetMethod(name, Late) == null && comobj.GetType().GetProperty(name, Late) != null)
				return Get(name);
			try
			{
				return comobj.GetType().InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.OptionalParamBinding | Late, null, comobj, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}
	}
}
