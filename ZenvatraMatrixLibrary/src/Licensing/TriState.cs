/*
 * A three-valued setting stored as a LicenseTier, where Yes, No and Unset are the members a, B and
 * A, plus a TypeConverter that property grids and designer serialization use to read and write it.
 * TriState converts to and from bool, int, LicenseTier and strings. Conversions that need a yes or
 * no answer throw when the value is unset, while ToBoolOrDefault substitutes a default supplied by
 * the caller. The converter builds on the explicit bool operator and the LicenseTier constructor.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Reflection.Emit;

namespace Zenvatra.MatrixLibrary.Licensing
{
  // Provides a enumeration that can be a Yes, a No or a Default value.

  [TypeConverter(typeof(TriStateConverter))]
  [Serializable]
  internal struct TriState: IFormattable, IComparable
  {
    public const LicenseTier No = LicenseTier.B;
    public const LicenseTier Yes = LicenseTier.a;
    public const LicenseTier Unset = LicenseTier.A;

    /// <summary>
    /// A default-constructed TriState holds the LicenseTier whose numeric value is 0.
    /// </summary>
    LicenseTier state;

    public TriState(LicenseTier value)
    {
      state = value;
    }

    public TriState(bool value)
    {
      state = value ? LicenseTier.a : LicenseTier.B;
    }

    // Gets or sets the encapsulated Ternary value.

    public LicenseTier Value
    {
      get
      {
        return state;
      }
      set
      {
        state = value;
      }
    }

    // Gets a value that determines wether this object encapsulated a value or not.

    public bool HasValue
    {
      get
      {
        return state != Unset;
      }
    }

    public int CompareTo(object obj)
    {
      // obj must be a boxed TriState, or the cast throws. Unset sorts below any set value, and two
      // set values compare by their LicenseTier numbers.
      TriState value = (TriState)obj;
      if (!HasValue && !value.HasValue)
        return 0;
      else if (!HasValue)
        return -1;
      else if (!value.HasValue)
        return 1;

      else
        return Value.CompareTo(value.Value);
    }

    public override string ToString()
    {
      return ToString("", CultureInfo.InvariantCulture);
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
      // The format and the provider are ignored, and the result is the LicenseTier member name.
      return Value.ToString();
    }

    // Returns the value encapsulated if the value has been set or the defaultValue.

    public bool ToBoolOrDefault(bool defaultValue)
    {
      // For example, an unset value with defaultValue true gives true, while a set value gives
      // true only for Yes.
      if (state == LicenseTier.A)
        return defaultValue;
      else
        return state == LicenseTier.a;
    }

    public static bool IsEqual(TriState value, TriState value2)
    {
      return value.Equals(value2);
    }

    public static bool IsLess(TriState value, TriState value2)
    {
      return value.CompareTo(value2) < 0;
    }

    public static bool IsGreater(TriState value, TriState value2)
    {
      return value.CompareTo(value2) > 0;
    }

    public static bool NotEqual(TriState value, TriState value2)
    {
      return value.Equals(value2) == false;
    }

    // Performs an explicit conversion from the instance to a bool.

    public static explicit operator bool(TriState value)
    {
      // An unset value throws ValueNotSetException here instead of being read as either side.
      if (!value.HasValue)
        throw new ValueNotSetException("E_ValueNotSet");
      else
        return value.Value == LicenseTier.a;
    }

    // Performs a conversion from a bool to a Ternary.

    public static TriState FromBool(bool value)
    {
      return new TriState(value ? LicenseTier.a : LicenseTier.B);
    }

    // Performs a conversion from an Integer to a Ternary.

    public static TriState FromInt(int value)
    {
      // Only the integer values of Yes and No map to those states, and any other integer becomes
      // Unset instead of failing.
      if (value == (int)LicenseTier.a)
        return new TriState(LicenseTier.a);
      else if (value == (int)LicenseTier.B)
        return new TriState(LicenseTier.B);
      else
        return FromState(LicenseTier.A);
    }

    public static explicit operator int(TriState value)
    {
      return (int)value.Value;
    }

    // Performs a conversion from an enumeration of type LicenseTier to a Ternary.

    public static TriState FromState(LicenseTier value)
    {
      return new TriState(value);
    }

    // Performs an explicit conversion from a Ternary to a LicenseTier.

    public static explicit operator LicenseTier(TriState value)
    {
      return value.Value;
    }

    public static TriState Parse(string value)
    {
      // Words are compared ignoring case, but single letters and digits must match exactly: "yes",
      // "TRUE", "T", "1" and "Y" give Yes, while "y" throws InvalidCastException. Null, empty,
      // "Default" and "D" give Unset.
      if (value == null || value.Length == 0 || String.Compare(value, "Default", true) == 0 || value == "D")
        return FromState(LicenseTier.A);
      else if (String.Compare(value, "Yes", true) == 0 || String.Compare(value, "True", true) == 0 || value == "T" || value == "1" || value == "Y")
        return FromState(LicenseTier.a);
      else if (String.Compare(value, "No", true) == 0 || String.Compare(value, "False", true) == 0 || value == "F" || value == "0" || value == "N")
        return FromState(LicenseTier.B);
      else
        throw new InvalidCastException();
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return false;
      // Null gives false, and an object that is not a boxed TriState makes the cast throw.
      TriState right = (TriState)obj;
      return state == right.Value;
    }

    public override int GetHashCode()
    {
      return state.GetHashCode();
    }
  }

  // Provides methods to convert a Ternary data type to and from other data types.

  internal sealed class TriStateConverter: TypeConverter
  {
    public TriStateConverter()
      : base()
    {
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
      if (sourceType == typeof(string) || sourceType == typeof(bool) || sourceType == typeof(LicenseTier))
        return true;
      return base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
      if (destinationType == typeof(string) || destinationType == typeof(bool) || destinationType == typeof(LicenseTier) || destinationType == typeof(InstanceDescriptor))
        return true;
      return base.CanConvertTo(context, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      string data = value as string;

      // Strings are parsed with Enum.Parse against LicenseTier, ignoring case, and not with
      // TriState.Parse, so text is read as a LicenseTier name or number.
      if (data != null)
        return new TriState((LicenseTier)Enum.Parse(typeof(LicenseTier), data, true));

      else if (value is bool)
        return new TriState((bool)value);

      else if (value is LicenseTier)
        return new TriState((LicenseTier)value);

      else
        return base.ConvertFrom(context, culture, value);
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == null)
        throw new ArgumentNullException("destinationType");

      // Each branch unboxes value as a TriState. The bool branch throws ValueNotSetException for
      // an unset value through the explicit bool operator.
      if (destinationType == typeof(string))
      {
        if (value == null)
          return null;

        TriState ex = (TriState)value;
        return ex.ToString(null, culture);

      }

      else if (destinationType == typeof(bool))
        return (bool)(TriState)value;

      else if (destinationType == typeof(LicenseTier))
      {
        return ((TriState)value).Value;
      }

      else if (destinationType == typeof(InstanceDescriptor))
      {
        // The descriptor names the TriState(LicenseTier) constructor with the current value, so
        // designer code serialization recreates the value through that constructor call.
        object[] arguments = new object[1];
        arguments[0] = ((TriState)value).Value;
        Type[] types = new Type[1];
        types[0] = typeof(LicenseTier);
        ConstructorInfo constructor = typeof(TriState).GetConstructor(types);
        return new InstanceDescriptor(constructor, arguments);
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
      return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
    {
      // Because the standard values are exclusive, a property grid offers only the three states
      // from GetStandardValues and accepts no free text.
      return true;
    }

    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
      // The states are listed in the order Unset, Yes, No.
      TriState[] values = new TriState[3];
      values[0] = new TriState(LicenseTier.A);
      values[1] = new TriState(LicenseTier.a);
      values[2] = new TriState(LicenseTier.B);

      return new StandardValuesCollection(values);
    }
  }
}
