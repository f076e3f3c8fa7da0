/*
 * Produces simulated tag data. UpdateTags walks the tag collection and hands each active read-only
 * tag to SimulateDataChange, which steps the value according to its variant type and stores it
 * with SetVQT. ReadTags and WriteTags each handle a batch of Count tags, fill one Errors slot per
 * tag and set Result to 0. WriteTags stores the supplied values through SetVQT, while ReadTags
 * leaves the tags untouched.
 */
using System;
using System.Runtime.InteropServices;
using NDI.SLIKDA.Interop;

namespace CSAdvancedServer
{
	public class CSimulate
	{
		/// <summary>
		/// Simulates raw data change in all active directly accessible tags
		/// </summary>
		/// <param name="Tags">Instance of tags collection object</param>
		public static void UpdateTags(ISLIKTags Tags)
		{
			// The collection is indexed from 1 to Count inclusive.
			for (int i = 1; i <= Tags.Count; ++i)
			{
				ISLIKTag Tag = Tags[i];
				// Only an exact apRead permission qualifies, so read/write tags, like inactive
				// ones, are rewritten with DefaultValues.SetVQT_Value and Good quality instead of
				// being stepped.
				if (Tag.Active && (Tag.AccessPermissions == (int)AccessPermissionEnum.apRead))
					SimulateDataChange(Tag, (int)QualityBits.Good);
				else
					Tag.SetVQT(DefaultValues.SetVQT_Value,
						(short)QualityBits.Good, DefaultValues.SetVQT_Timestamp);
			}
		}

		public static void ReadTags(int Count, ISLIKTag[] Tags, int[] Errors, ref int Result)
		{
			for (int i = 0; i < Count; ++i)
				Errors[i] = 0;
			Result = 0;
		}

		public static void WriteTags(int Count, ISLIKTag[] Tags, object[] Values, Int16[] Qualities,
			DateTime[] Timestamps, int[] Errors, ref int Result)
		{
			Int16 nQuality = (Int16)QualityBits.Good;
			DateTime Timestamp = DefaultValues.SetVQT_Timestamp;
			object Value;

			for (int i = 0; i < Count; ++i)
			{
				// Any exception only marks this tag with E_FAIL and the loop goes on. Examples are
				// a null value at GetType, or a non-empty Qualities or Timestamps array shorter
				// than Count.
				try
				{
					//Take care of CURRENCY VT: Value is not automaticaly converted to CurrencyWrapper as with other values
					if (Values[i].GetType() == typeof(Decimal))
						Value = new CurrencyWrapper(Values[i]);
					else
						Value = Values[i];

					// An empty Qualities or Timestamps array leaves Good quality and the default
					// timestamp in place for every tag.
					if (Qualities.Length > 0)
						nQuality = Qualities[i];

					if (Timestamps.Length > 0)
						Timestamp = Timestamps[i];

					Tags[i].SetVQT(Value, nQuality, Timestamp);
					Errors[i] = 0;
				}
				catch (System.Exception)
				{
					Errors[i] = unchecked((int)0x80004005); // E_FAIL
				}
			}

			Result = 0;
		}

		static void SimulateDataChange(ISLIKTag Tag, int nQuality)
		{
			object Value = Tag.Value;

			switch ((VarEnum)Tag.DataType)
			{
				case VarEnum.VT_BOOL:
					bool bBool = (bool)Value;
					Value = !bBool;
					break;

				case VarEnum.VT_UI1:
					byte bByte = (byte)Value;
					// Counts up by 1 and wraps after 251: 250 becomes 251, and 251 becomes 0.
					if (bByte > 250)
						bByte = 0;
					else
						bByte++;
					Value = bByte;
					break;

				case VarEnum.VT_I2:
					Int16 nInt16 = (Int16)Value;
					// Steps by 4 and wraps once above 10000: 10000 becomes 10004, and 10004 then
					// becomes -10000.
					if (nInt16 > 10000)
						nInt16 = -10000;
					else
						nInt16 += 4;
					Value = nInt16;
					break;

				case VarEnum.VT_I4:
					Int32 nInt32 = (Int32)Value;
					// Same pattern, with a step of 9 and a wrap to -1000000 once above 1000000.
					if (nInt32 > 1000000)
						nInt32 = -1000000;
					else
						nInt32 += 9;
					Value = nInt32;
					break;

				case VarEnum.VT_R4:
					Single dFloat = (Single)Value;
					// Values above 1e20 restart at -1e20. Positive values grow by 10% (1 becomes
					// 1.1). Others become x/1.1+1 (-11 becomes -9, and 0 becomes 1), so they climb
					// toward the positive range.
					if (dFloat > (Single)1e20)
						dFloat = (Single)(-1e20);

					if (dFloat > 0)
						dFloat *= (Single)1.1;
					else
						dFloat = (Single)(dFloat / 1.1 + 1);
					Value = dFloat;
					break;

				case VarEnum.VT_R8:
					double dDouble = (double)Value;
					// Same scheme as R4, with a factor of 1.2 and a limit of 1e50.
					if (dDouble > 1e50)
						dDouble = -1e50;

					if (dDouble > 0)
						dDouble *= 1.2;
					else
						dDouble = dDouble / 1.2 + 1;
					Value = dDouble;
					break;

				case VarEnum.VT_CY:
					// Adds 1 and rewraps the result so it is stored as currency.
					Value = new CurrencyWrapper(decimal.Add((decimal)Value, 1));
					break;

				case VarEnum.VT_DATE:
					Value = DateTime.Now;
					break;

				case VarEnum.VT_BSTR:
					Value = "Current time is " + DateTime.Now.ToLongTimeString();
					break;
			}

			// Types not handled above are written back unchanged, with the given quality.
			Tag.SetVQT(Value, (short)nQuality, DefaultValues.SetVQT_Timestamp);
		}
	}
}
