/*
 * Declares a text field holding one string per CultureInfo, enumerable as culture/value pairs,
 * cloneable and comparable, and editable per culture or wholesale through Assign.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VALRELIO.Runtime.Metadata.Model
{
    /// <summary>
    /// 多语言支持字段
    /// </summary>
    public interface IMultilingualField : IEnumerable<KeyValuePair<CultureInfo, string>>, ICloneable, IComparable
    {
        string GetValue(CultureInfo culture);
        void Assign(IMultilingualField field);
        void SetValue(CultureInfo culture, string value);
        void Remove(CultureInfo culture);
    }
}
