/*
 * Copies one value by reflection between a named public field or property on two objects. SrcToDst
 * copies from src to dst and DstToSrc from dst to src. Both read with GetValue and write through
 * SetValue, which converts the value to the target member's type. A missing member or a failing
 * setter surfaces as ObjectBindingException.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace Rennonor.Forms {
	/// <summary>
	/// ObjectBinding is used to bind data to a control members or properties.
	/// for example
	/// new ObjectBinding(person, "age", numericUpDownAge, "Value");
	/// </summary>
	public struct ObjectBinding {
		private object src;
		private string src_property;

		private object dst;
		private string dst_property;

		public ObjectBinding(object src, string src_property, object dst, string dst_property) {
			this.src = src;
			this.src_property = src_property;
			this.dst = dst;
			this.dst_property = dst_property;
		}

		#region public void SrcToDst() ...
		public void SrcToDst() {
			SetValue(
				dst,
				dst_property,
				GetValue(src, src_property)
				);
		}
		#endregion
		#region public void DstToSrc() ...
		public void DstToSrc() {
			SetValue(
				src,
				src_property,
				GetValue(dst, dst_property)
				);
		}
		#endregion

		#region private object GetValue(object obj, string name) ...
		private object GetValue(object obj, string name) {
			Type t = obj.GetType();
			FieldInfo fi;
			PropertyInfo pi;

			object result = null;
			// A field is looked up before a property of the same name, with case-sensitive
			// matching.
			if ((fi = t.GetField(name)) != null)
				result = fi.GetValue(obj);
			else if ((pi = t.GetProperty(name)) != null)
				result = pi.GetValue(obj, null);
			else
				throw new ObjectBindingException(
					string.Format("can't find the member named {0} of object {1} (type={2})",
						name,
						obj.ToString(),
						t.ToString()));

			return result;
		}
		#endregion
		private void SetValue(object obj, string name, object val) {
			Type t = obj.GetType();
			FieldInfo fi;
			PropertyInfo pi;

			if ((fi = t.GetField(name)) != null) {
				// Conversion runs before the try, so conversion errors propagate unchanged and are
				// not wrapped.
				object converted = ConvertValue(val, fi.FieldType);
				try {
					fi.SetValue(obj, converted);
				}
				catch (System.Reflection.TargetInvocationException e) {
					// Unwraps the reflection wrapper so the setter's own exception becomes the
					// inner exception.
					throw new ObjectBindingException("error binding field" + fi.Name, e.InnerException);
				}
			}
			else if ((pi = t.GetProperty(name)) != null) {
				object converted = ConvertValue(val, pi.PropertyType);
				try {
					pi.SetValue(obj, converted, null);
				}
				catch (System.Reflection.TargetInvocationException e) {
					throw new ObjectBindingException("error binding property" + pi.Name, e.InnerException);
				}
			}
			else
				throw new ObjectBindingException(
					string.Format("can't find the member named {0} of object {1} (type={2})",
						name,
						obj.ToString(),
						t.ToString()));
		}

		private object ConvertValue(object val, Type type) {
			// Null, same-type and non-IConvertible values pass through unchanged. Otherwise
			// Convert.ChangeType converts them: a decimal 42 going into an int member becomes 42,
			// and the string "abc" going into an int member throws FormatException.
			if (val == null || val.GetType() == type || !(val is IConvertible))
				return val;
			else
				return Convert.ChangeType(val, type);
		}
	}

	/// <summary>
	/// Raised for unknown member names and for exceptions thrown by a setter during binding.
	/// </summary>
	public class ObjectBindingException : ApplicationException {
		public ObjectBindingException(string text)
			: base(text) {
		}

		public ObjectBindingException(string text, System.Exception innerexception)
			: base(text, innerexception) {
		}
	}
}
