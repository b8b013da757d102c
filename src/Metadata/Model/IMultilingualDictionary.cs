/*
 * Declares a cloneable, enumerable map from int keys to multilingual fields, with Assign taking
 * another dictionary.
 */
using System;
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata.Model
{
	/// <summary>
	/// 多语言字典
	/// </summary>
	public interface IMultilingualDictionary : IEnumerable<KeyValuePair<int, IMultilingualField>>, ICloneable
	{
		void Assign(IMultilingualDictionary field);
	}
}
