using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;
using Rennonor.Diagnostics;
using Rennonor.Exceptions;

namespace Rennonor.Xml
{
	/// <summary>
	/// What Load does when the file is missing or cannot be read back.
	/// </summary>
	public enum DeserializeErrorStrategy
	{
		/// <summary>Return null.</summary>
		ReturnNull,
		/// <summary>Return a new instance of the type.</summary>
		UseDefault,
		/// <summary>A missing file gives a new instance; an unreadable one is logged and thrown.</summary>
		ReportAndThrow
	}

	/// <summary>
	/// Reads and writes objects as XML files. The XmlSerializer of each type is built once and
	/// kept, since building one is slow.
	/// </summary>
	public sealed class FastXmlSerializer
	{
		private static Hashtable serializers = new Hashtable();

		private FastXmlSerializer() {}

		private static XmlSerializer GetSerializer(Type type)
		{
			lock (serializers)
			{
				XmlSerializer serializer = (XmlSerializer) serializers[type];
				if (serializer == null)
					serializers[type] = serializer = new XmlSerializer(type, ReadOnlyMembers(type));
				return serializer;
			}
		}

		/// <summary>
		/// Read-only properties of a dictionary or interface type (XmlSerializableHashtable's
		/// InnerHashtable, Keys and Values) can't be written back, and XmlSerializer refuses them:
		/// they are left out, in the type and in the types of its members.
		/// </summary>
		private static XmlAttributeOverrides ReadOnlyMembers(Type type)
		{
			XmlAttributeOverrides overrides = new XmlAttributeOverrides();
			LeaveOutReadOnly(type, overrides, new Hashtable());
			return overrides;
		}

		private static void LeaveOutReadOnly(Type type, XmlAttributeOverrides overrides, Hashtable seen)
		{
			if (seen.Contains(type) || type.IsPrimitive || type.Namespace == null || type.Namespace.StartsWith("System"))
				return;
			seen[type] = type;
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (!property.CanWrite && property.GetIndexParameters().Length == 0
					&& (property.PropertyType.IsInterface || typeof(IDictionary).IsAssignableFrom(property.PropertyType)))
					overrides.Add(type, property.Name, new XmlAttributes { XmlIgnore = true });
				else
					LeaveOutReadOnly(property.PropertyType, overrides, seen);
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				LeaveOutReadOnly(field.FieldType, overrides, seen);
		}

		public static object Load(string file, Type type, DeserializeErrorStrategy strategy)
		{
			if (!File.Exists(file))
				return strategy == DeserializeErrorStrategy.ReturnNull ? null : Activator.CreateInstance(type);
			try
			{
				using (FileStream stream = File.OpenRead(file))
					return GetSerializer(type).Deserialize(stream);
			}
			catch (Exception e)
			{
				switch (strategy)
				{
					case DeserializeErrorStrategy.ReturnNull:
						return null;
					case DeserializeErrorStrategy.UseDefault:
						Log.Info("{0} could not be read, using defaults: {1}", file, e.Message);
						return Activator.CreateInstance(type);
					default:
						Log.Error(e, "Could not read " + file);
						throw new RennonorException("Could not read " + file + ": " + e.Message, e);
				}
			}
		}

		public static void Save(string file, object obj)
		{
			Save(file, obj, false);
		}

		/// <summary>
		/// With anyType, an object the XmlSerializer refuses (an exception, say) is written by the
		/// SoapFormatter instead.
		/// </summary>
		public static void Save(string file, object obj, bool anyType)
		{
			XmlSerializer serializer = null;
			try
			{
				serializer = GetSerializer(obj.GetType());
			}
			catch (InvalidOperationException)
			{
				if (!anyType)
					throw;
			}
			string dir = Path.GetDirectoryName(Path.GetFullPath(file));
			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			using (FileStream stream = File.Create(file))
			{
				if (serializer != null)
					serializer.Serialize(stream, obj);
				else
					new SoapFormatter().Serialize(stream, obj);
			}
		}
	}
}
