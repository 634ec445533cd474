/*
 * Appends one query parameter whose value lists, comma-separated, the label short names of every
 * enum member whose bits are all set in a flag value.
 */
using System;
using System.Text;
using System.Linq;

public partial class MapUrlBuilder : LoadOperation
{
	public partial class RequestOptions
	{
		private void AppendNamedFlags(StringBuilder builder, string name, Type enumType, int flags)
		{
			// The name and equals sign are written even when no member matches, which leaves the
			// value empty.
			builder.Append("&").Append(name).Append("=");
			Array values = Enum.GetValues(enumType);
			bool separator = false;

			for (int i = 0; i < values.Length; i++)
			{
				int value = (int)values.GetValue(i);
				// A zero-valued member always passes this test.
				if ((flags & value) == value)
				{
					if (separator)
					{
						builder.Append(",");
					}

					var attributes = EnumHelper.GetField(enumType, Enum.GetName(enumType, value)).GetCustomAttributes(typeof(MapUrlBuilder.LabelAttribute), false).ToArray();
					builder.Append(((MapUrlBuilder.LabelAttribute)attributes[0]).ShortName);

					separator = true;
				}
			}
		}
	}
}
