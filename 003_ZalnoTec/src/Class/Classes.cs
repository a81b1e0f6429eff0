/*
 * Gathers shared helpers for the app. SexagesimalAngle splits decimal degrees into degrees,
 * minutes, seconds and a five-digit fraction of a second, formats them as coordinate text with a
 * hemisphere letter, and converts text or its fields back to decimal degrees. Xamarin.Forms
 * subclasses, a style and a color lookup give entries, pickers, buttons and labels fixed looks;
 * the month picker's item text is the same text MesToDate matches. The remaining pieces add paging
 * and empty checks, read and write application properties, run a press animation, format currency
 * and pack a DataSet into compressed Base64.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZalnoTec.Class
{
    /// <summary>
    /// Stores an angle as a sign flag plus non-negative parts. Milliseconds is not thousandths but
    /// the fraction of a second scaled by 100000, so FromDouble leaves it between 0 and 99999.
    /// </summary>
    public class SexagesimalAngle
    {
        public bool IsNegative { get; set; }
        public int Degrees { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }
        public int Milliseconds { get; set; }

        /// <summary>
        /// Wraps the input into the range -180 to 180 in steps of 360 (for example, 190 becomes
        /// -170), then splits the absolute value. Trace for -23.5505: IsNegative is true and
        /// Degrees is 23; minutesFull is 33.03, so Minutes is 33; secondsFull is 1.8, so Seconds is
        /// 1; and the fraction 0.8 times 100000 gives Milliseconds 80000.
        /// </summary>
        public static SexagesimalAngle FromDouble(decimal angleInDegrees)
        {
            while (angleInDegrees < -180.0M)
                angleInDegrees += 360.0M;

            while (angleInDegrees > 180.0M)
                angleInDegrees -= 360.0M;

            SexagesimalAngle result = new SexagesimalAngle();
            result.IsNegative = angleInDegrees < 0;
            angleInDegrees = Math.Abs(angleInDegrees);

            result.Degrees = (int)Math.Truncate(angleInDegrees);
            decimal delta = angleInDegrees - result.Degrees;
            decimal minutesFull = delta * 60;
            decimal minutesDecimalPart = minutesFull - Math.Truncate(minutesFull);
            decimal secondsFull = minutesDecimalPart * 60;
            decimal secondsTruncated = Math.Truncate((1000000 * secondsFull)) / 1000000;


            decimal secondsDecimalPart = secondsTruncated - Math.Truncate(secondsTruncated);

            decimal millisecondsDecimalPart = 100000 * secondsDecimalPart;
            decimal millisecondsIntegralPart = Math.Truncate(millisecondsDecimalPart);

            result.Minutes = (int)Math.Truncate(minutesFull);

            result.Seconds = (int)Math.Truncate(secondsTruncated);
            result.Milliseconds = (int)millisecondsIntegralPart;

            return result;
        }

        /// <summary>
        /// Writes signed degrees with two-digit minutes and seconds, for example -23° 33' 01", and
        /// leaves out the fraction of a second.
        /// </summary>
        public override string ToString()
        {
            int deg = IsNegative ? -Degrees : Degrees;
            return string.Format("{0}° {1:00}' {2:00}\"", deg, Minutes, Seconds);
        }

        /// <summary>
        /// Writes unsigned degrees followed by a hemisphere letter for the axis named by format,
        /// "NS" or "WE"; any other format throws NotImplementedException.
        /// </summary>
        public string ToString(string format)
        {
            // The five-digit fraction is padded on the left and its last digit is removed below,
            // so 80000 prints as .8000 and 5 prints as .0000. The {3:0000} specifier has no effect
            // because the argument is already a string.
            string milliseconds = Convert.ToString(this.Milliseconds).PadLeft(5, '0');

            switch (format)
            {
                case "NS":
                    return string.Format("{0}° {1:00}' {2:00}\".{3:0000} {4}", Degrees, Minutes, Seconds, milliseconds.Remove(milliseconds.Length - 1), IsNegative ? 'S' : 'N');
                case "WE":
                    return string.Format("{0}° {1:00}' {2:00}\".{3:0000} {4}", Degrees, Minutes, Seconds, milliseconds.Remove(milliseconds.Length - 1), IsNegative ? 'W' : 'E');
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Parses text shaped like the output of ToString(format) into signed decimal degrees. If
        /// any of the four numeric parts is missing, arrCoord is too short and the indexing below
        /// throws.
        /// </summary>
        public static double ConvertDegreeAngleToDouble(string coord)
        {
            // The sign is decided here, before the letters are stripped below; afterwards S and W
            // are gone.
            var multiplier = (coord.Contains("S") || coord.Contains("W")) ? -1 : 1;

            coord = coord.Replace(" ", "");
            coord = coord.Replace("°", ":");
            coord = coord.Replace("'", ":");
            coord = coord.Replace("\"", ":");
            // Removing the dot merges the seconds separator with the fraction, so 01".8000 becomes
            // 01:8000, which supplies the third and fourth fields.
            coord = coord.Replace(".", "");

            coord = coord.Replace("S", "");
            coord = coord.Replace("W", "");
            coord = coord.Replace("N", "");
            coord = coord.Replace("E", "");

            var arrCoord = coord.Split(':');

            var degrees = double.Parse(arrCoord[0]);
            var minutes = double.Parse(arrCoord[1]) / 60;
            var seconds = double.Parse(arrCoord[2]) / 3600;
            // The fourth field is read as hundred-thousandths of a second, since 360000000 is 3600
            // times 100000.
            var milliseconds = double.Parse(arrCoord[3]) / 360000000;

            return ((degrees + minutes + seconds + milliseconds) * multiplier);
        }

        /// <summary>
        /// Rebuilds decimal degrees from the fields using the same scales. For example, 23, 33, 1
        /// and 80000 give 23 + 0.55 + 0.000278 + 0.000222 = 23.5505, negated when IsNegative is
        /// set. Convert.ToString formats the result in the current culture.
        /// </summary>
        public string ConvertDegreeAngleToDouble()
        {
            var multiplier = (this.IsNegative) ? -1 : 1;

            var degrees = Convert.ToDouble(this.Degrees);
            var minutes = Convert.ToDouble(this.Minutes) / 60;
            var seconds = Convert.ToDouble(this.Seconds) / 3600;
            var milliseconds = Convert.ToDouble(this.Milliseconds) / 360000000;

            return Convert.ToString((degrees + minutes + seconds + milliseconds) * multiplier);
        }
        
        public string getPontoCardeal(string format)
        {
            switch (format)
            {
                case "NS":
                    return IsNegative ? "S" : "N";
                case "WE":
                    return IsNegative ? "W" : "E";
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Fills Seconds and the five-digit fraction from text such as "12.3": the part after the
        /// dot is padded on the right to four digits and a 5 is appended, giving 30005. Without a
        /// dot the fraction becomes 5. An unparsable seconds part becomes 0 and an unparsable
        /// fraction becomes 5. Text with more than one dot sets both fields to zero.
        /// </summary>
        public void setSecAndMili(string secAndMili)
        {

            var arrList = secAndMili.Split('.');
            int valor;

            switch (arrList.Length)
            {
                case 1:
                    if (int.TryParse(arrList[0], out valor))
                    {
                        this.Seconds = valor;
                    }
                    else
                    {
                        this.Seconds = 0;
                    }

                    this.Milliseconds = 5;

                    break;

                case 2:
                    if (int.TryParse(arrList[0], out valor))
                    {
                        this.Seconds = valor;
                    }
                    else
                    {
                        this.Seconds = 0;
                    }

                    if (int.TryParse(arrList[1].PadRight(4, '0') + "5", out valor))
                    {
                        this.Milliseconds = valor;
                    }
                    else
                    {
                        this.Milliseconds = 5;
                    }

                    break;

                default:
                    this.Seconds = 0;
                    this.Milliseconds = 0;

                    break;
            }
        }
    }

    /// <summary>
    /// Each call builds a new Style for Entry with a half-transparent white background and white
    /// text.
    /// </summary>
    public class Styles
    {
        public Style styleEdit()
        {
            var style = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.BackgroundColorProperty, Value = Color.FromRgba(255, 255, 255, 0.5) },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.White }
                }
            };

            return style;
        }
    }

    public static class PagingExtensions
    {
        /// <summary>
        /// Pages are numbered from 1: page 3 with pageSize 20 skips 40 items and takes the next 20.
        /// </summary>
        public static IQueryable<TSource> Page<TSource>(this IQueryable<TSource> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }
        public static IEnumerable<TSource> Page<TSource>(this IEnumerable<TSource> source, int page, int pageSize)
        {
            return source.Skip((page - 1) * pageSize).Take(pageSize);
        }
    }

    public class Util
    {
        /// <summary>
        /// Returns the stored application property, or null when the key is absent, so a stored
        /// null looks the same as a missing key.
        /// </summary>
        public object GetPropDevice(string nome)
        {
            if (Application.Current.Properties.ContainsKey(nome))
                return Application.Current.Properties[nome];
            else
                return null;
        }
        public async Task SetPropDevice(string nome, object valor)
        {
            Application.Current.Properties[nome] = valor;
            // The save is started but not awaited, so the returned task can complete before the
            // properties are persisted.
            Application.Current.SavePropertiesAsync();
        }
        /// <summary>
        /// Plays a shrink, grow and settle scaling in three 100 ms steps and keeps the view
        /// disabled meanwhile. Types are compared exactly, so a subclass such as DratevikButton
        /// matches no branch and no animation runs; a null obj throws at GetType. Returns true
        /// whenever it completes.
        /// </summary>
        public async Task<bool> aniPopup(object obj)
        {
            uint duration = 100;
            if (obj.GetType() == typeof(Button))
            {

                var aux = (Button)obj;
                aux.IsEnabled = false;
                await aux.ScaleTo(0.9, duration, Easing.BounceIn);
                await aux.ScaleTo(1.1, duration, Easing.BounceOut);
                await aux.ScaleTo(1, duration, Easing.BounceIn);
                aux.IsEnabled = true;

            }
            else if (obj.GetType() == typeof(Image))
            {

                var aux = (Image)obj;
                aux.IsEnabled = false;
                await aux.ScaleTo(0.9, duration, Easing.BounceIn);
                await aux.ScaleTo(1.2, duration, Easing.BounceIn);
                await aux.ScaleTo(1, duration, Easing.BounceIn);
                aux.IsEnabled = true;

            }
            else if (obj.GetType() == typeof(AnimatedButton))
            {

                var aux = (AnimatedButton)obj;
                aux.IsEnabled = false;
                await aux.ScaleTo(0.9, duration, Easing.BounceIn);
                await aux.ScaleTo(1.2, duration, Easing.BounceIn);
                await aux.ScaleTo(1, duration, Easing.BounceIn);
                aux.IsEnabled = true;

            }
            return true;
        }
        public class GeoClass
        {
            public DateTimeOffset Status;
            public double Latitude;
            public double Longitude;
        }
    }

    public static class DratevikExtend {
        /// <summary>
        /// Whitespace does not count as empty. A string whose static type is object binds to the
        /// overload below, which only checks for null.
        /// </summary>
        public static bool isEmptyOrNull(this string obj)
        { 
            return obj == null || obj == "";
        }

        public static bool isEmptyOrNull(this object obj)
        { 
            return obj == null;
        }

        /// <summary>
        /// Maps an upper-cased month name in the current culture, the same text DratevikPickerMes
        /// lists, to a number from 1 to 12. Any unmatched text, null included, returns 1, the same
        /// value as January.
        /// </summary>
        public static int MesToDate(this string obj)
        {

            int mes = 1;
            for (int i = 1; i <= 12; i++)
            {
                DateTime data = new DateTime(DateTime.Now.Year, i, 1);
                if (obj == data.ToString("MMMM").ToUpper())
                {
                    return i;
                }
            }
            return mes;
        }
    }

    public class DratevikCores
    {
        public Color COR;
        /// <summary>
        /// The eight-digit hex values are ARGB with alpha 80, which is about half opaque; any other
        /// action gets opaque white.
        /// </summary>
        public DratevikCores(DratevikAcoes cor)
        {
            switch (cor)
            {
                case DratevikAcoes.ENVIAR:
                    this.COR = Color.FromHex("8042B229");
                    break;
                case DratevikAcoes.CANCELAR:
                    this.COR = Color.FromHex("802969b2");
                    break;
                case DratevikAcoes.EXCLUIR:
                    this.COR = Color.FromHex("80BA1A1A");
                    break;
                case DratevikAcoes.ATIVO:
                    this.COR = Color.FromHex("80489DC2");
                    break;
                case DratevikAcoes.INATIVO:
                    this.COR = Color.FromHex("80AFB4B6");
                    break;
                default:
                    this.COR = Color.FromHex("FFFFFF");
                    break;
            }
        }

    }

    public class DratevikPicker : Picker {
        public DratevikPicker() {
            this.BackgroundColor = Color.FromHex("33cccbcb");
        }
	}

	/// <summary>
	/// Lists the twelve month names, upper-cased in the current culture, and preselects the current
	/// month.
	/// </summary>
	public class DratevikPickerMes : DratevikPicker {
        public DratevikPickerMes() {
            for (int i = 1; i <= 12; i++)
            {
                DateTime data = new DateTime(DateTime.Now.Year, i, 1);
                this.Items.Add(data.ToString("MMMM").ToUpper());
            }
            this.SelectedIndex = DateTime.Now.Month - 1;
        }
	}
    public class DratevikPickerAno : DratevikPicker
    {
        /// <summary>
        /// Lists eleven years, from five before to five after the current one, so index 5
        /// preselects the current year.
        /// </summary>
        public DratevikPickerAno()
        {

            int count = DateTime.Now.Year - 5;
            while (count <= DateTime.Now.Year + 5)
            {
                this.Items.Add(count.ToString());
                count++;
            }
            this.SelectedIndex = 5;
        }
    }

    public class NumericTextBox : Entry {
		public NumericTextBox(){
			this.Keyboard = Keyboard.Numeric;
		}
	}

	/// <summary>
	/// SetImeToNext and FontSize are plain fields, not bindable properties, so bindings and styles
	/// cannot set them.
	/// </summary>
	public class DratevikEntry : Entry {
		public bool SetImeToNext = true;
		public int FontSize = 14;
        public void ShowKeyboard()
        {
            this.Focus();
            if (OnShowKeyboard != null)
            {
                OnShowKeyboard();
            }
        }
        public event Action OnShowKeyboard;
        /// <summary>
        /// This event is declared by this class and is raised only by InvokeCompleted, with null
        /// event args.
        /// </summary>
        public event EventHandler Completed;

		public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create<DratevikEntry, ReturnType>(s => s.ReturnType, ReturnType.Done);

		public ReturnType ReturnType {
			get{ return (ReturnType)GetValue(ReturnTypeProperty); }
			set { SetValue(ReturnTypeProperty, value); }
		}

		public void InvokeCompleted()
		{
			if (Completed != null)
				Completed(this, null);
		}
	}

	public class DratevikEditor : Editor {
		public DratevikEditor() {
			this.BackgroundColor = Color.FromHex("33cccbcb");
		}

	}

	public class DratevikButton : Button {
		public DratevikButton() {
			this.TextColor = Color.White;
			this.BackgroundColor = Color.FromHex("1B90D5");
			this.BorderRadius = 10;
		}

	}

	public class DratevikLabel : Label {
		public DratevikLabel() {
			this.TextColor = Color.Gray;
			this.FontSize = 16;
		}

	}

	public static class EnumerableExtensions
	{
		/// <summary>
		/// Returns the zero-based position of the first item whose Equals matches obj, or -1 when
		/// no item matches or the sequence is empty. A null item reached before a match throws when
		/// Equals is called on it.
		/// </summary>
		public static int IndexOf(this System.Collections.IEnumerable self, object obj)
		{
			int pos = -1;

			// A fresh enumerator already stands before the first item.
			var enumerator = self.GetEnumerator();
			int i = 0;

			while (enumerator.MoveNext())
			{
				if (enumerator.Current.Equals(obj))
				{
					pos = i;
					break;
				}
				i++;
			}

			return pos;
		}
	}

	/// <summary>
	/// Only decimal values become currency text. Formatting uses the thread's current culture
	/// rather than the culture argument, and all other values pass through unchanged. ConvertBack
	/// throws, so the converter works only from source to target.
	/// </summary>
	public class CurrencyValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType,
							  object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is decimal) {
				var val = (decimal)value;
				return String.Format("{0:C}", val);
			}
            return value;
		}

		public object ConvertBack(object value, Type targetType,
								  object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}


    public class DataSetUtils
    {

        /// <summary>
        /// Compress a DataSet into an array of bytes. The bytes can later be used to re-build the DataSet
        /// </summary>
        /// <param name="dataset">The DataSet to compress</param>
        /// <returns>An array of bytes representing the compressed DataSet</returns>
        public static byte[] Compress(System.Data.DataSet dataset)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            // Closing zip before calling ToArray flushes the final gzip block and footer into mem;
            // reading earlier would give an incomplete stream. Closing zip also closes mem, but
            // ToArray still works on a closed MemoryStream.
            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(mem, System.IO.Compression.CompressionMode.Compress);

            dataset.WriteXml(zip, System.Data.XmlWriteMode.WriteSchema);
            zip.Close();

            byte[] compressed = mem.ToArray();

            mem.Close();

            return compressed;
        }


        /// <summary>
        /// Decompress a byte array into a previously compressed DataSet
        /// </summary>
        /// <param name="data">The compressed DataSet represented in a byte array</param>
        /// <returns>The rebuilt non-compressed DataSet</returns>
        public static System.Data.DataSet Decompress(byte[] data)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream(data);
            System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(mem, System.IO.Compression.CompressionMode.Decompress);

            System.Data.DataSet dataset = new System.Data.DataSet();
            // ReadSchema rebuilds the tables and columns from the schema that Compress wrote with
            // WriteSchema.
            dataset.ReadXml(zip, System.Data.XmlReadMode.ReadSchema);
            zip.Close();
            mem.Close();

            return dataset;
        }


        /// <summary>
        /// Convert a string (hex) to an array of bytes. The resultant array of bytes may then be
        /// de-compressed using the Decompress method to produce a working DataSet.
        /// </summary>
        /// <param name="hex">The hex to be converted to an array of bytes</param>
        /// <returns>The bytes represented in the hex parameter</returns>
        public static byte[] StringHexToByteArray(string hex)
        {
            // Each pair of hex characters makes one byte, so "0aff" gives 0x0A and 0xFF. An
            // odd-length string throws on the last Substring.
            int charCount = hex.Length;
            byte[] bytes = new byte[charCount / 2];
            for (int i = 0; i < charCount; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }

        
        /// <summary>
        /// Convert an array of bytes into a string with hex allowing easy storage of byte data, i.e. result of Compress
        /// being passed as a parameter to this method to the be made printable/storable. This method should be used for
        /// visibility purposes. The alternative is to use the .NET methods directly to convert the data to Base64.
        /// </summary>
        /// <param name="ba">An array of bytes</param>
        /// <returns>A hex representaion of the arrray of bytes</returns>
        public static string ByteArrayToStringHex(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        public static byte[] StringToByteArray(string str)
        {
            return Convert.FromBase64String(str);
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return Convert.ToBase64String(ba);
        }
                
        public static string ConvertDataSetToString(System.Data.DataSet dataSet)
        {
            return ByteArrayToString(Compress(dataSet));
        }

        /// <summary>
        /// Creates one column per public property of T, named after the property and typed with
        /// Nullable unwrapped, then adds one row per item in list order. Properties come from
        /// typeof(T), so members found only on a runtime subclass are left out.
        /// </summary>
        public static System.Data.DataTable ClassToDataTable<T>(IEnumerable<T> list)
        {
            Type type = typeof(T);
            var properties = type.GetProperties();

            System.Data.DataTable dataTable = new System.Data.DataTable();
            dataTable.TableName = type.Name; //Classe name

            foreach (var info in properties)
            {
                dataTable.Columns.Add(new System.Data.DataColumn(info.Name, Nullable.GetUnderlyingType(info.PropertyType) ?? info.PropertyType));
            }

            foreach (T entity in list)
            {
                object[] values = new object[properties.Length];
                for (int i = 0; i < properties.Length; i++)
                {
                    values[i] = properties[i].GetValue(entity);
                }

                dataTable.Rows.Add(values);
            }

            return dataTable;
        }

    }

    /// <summary>
    /// Plain holder of five integer counters, with no logic of its own.
    /// </summary>
    public class ValidaDominante
    {
        public ValidaDominante()
        {
        }

        public int TOTAL_GRUPO
        {
            get;
            set;
        }

        public int TOTAL_VAR
        {
            get;
            set;
        }

        public int NUM_FILA 
        {
            get;
            set;
        }

        public int NUM_ARVORE
        {
            get;
            set;
        }

        public int NUM_FUSTE
        {
            get;
            set;
        }

    }

}
