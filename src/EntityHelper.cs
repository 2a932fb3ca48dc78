/*
 * Turns an entity object's public properties into text and reads such text back into an entity
 * through reflection, in two formats: name:value pairs joined by '┋', and a single-quoted
 * JSON-like object. EntityHelper takes property names and values from the first constructor
 * argument, and the two From methods look up property types on that object but write the parsed
 * values into the second argument. The Common helpers escape and restore separator characters in
 * pairs for the JSON-like form. byte[] values travel as Base64 and double values in round-trip "R"
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace SelreVik.Silverlight
{
    class Common
    {
        /// <summary>
        /// 获取字段在C# Entity内定义的私有变量
        /// </summary>
        /// <param name="strField"></param>
        /// <returns></returns>
        internal static string GetFormatEntityPrivateField(string strField)
        {
            // Lower-cases the name before trimming, so " UserName " becomes "_username".
            return "_" + strField.ToLower().Trim();
        }

        /// <summary>
        /// json: 将特殊字符替换为json转义字符（键专用）
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static string ReplaceToJsonKey(string source)
        {
            // Keys escape ':' because each pair is split at its first ':', which must be the one
            // after the key. Values (below) leave ':' alone for the same reason.
            return source.Replace(",", "_x002C_").Replace(":", "_x003A_").Replace("'", "_x0027_");
        }

        /// <summary>
        /// json: 将json转义字符替换为特殊字符（键专用）
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        internal static string ReplaceFromJsonKey(string json)
        {
            // Reverses ReplaceToJsonKey, so a key that went out as "a_x003A_b" comes back as
            // "a:b".
            return json.Replace("_x002C_", ",").Replace("_x003A_", ":").Replace("_x0027_", "'");
        }

        /// <summary>
        /// json: 将特殊字符替换为json转义字符（值专用）
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static string ReplaceToJsonValue(string source)
        {
            // Escaping '"' keeps FromJSON from turning a value's double quotes into single quotes
            // when it rewrites quoting.
            return source.Replace(",", "_x002C_").Replace("'", "_x0027_").Replace("\"", "_x0022_");
        }

        /// <summary>
        /// json: 将json转义字符替换为特殊字符（值专用）
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        internal static string ReplaceFromJsonValue(string json)
        {
            // Reverses ReplaceToJsonValue, turning "O_x0027_Neil" back into "O'Neil".
            return json.Replace("_x002C_", ",").Replace("_x0027_", "'").Replace("_x0022_", "\"");
        }
    }

    /// <summary>
    /// 实体类辅助器
    /// </summary>
    /// <typeparam name="Entity"></typeparam>
    public class EntityHelper<Entity> where Entity : class
    {
        /// <summary>
        /// 记录原有的实例对象
        /// </summary>
        Entity _entity;

        /// <summary>
        /// 结果返回的实例对象
        /// </summary>
        Entity _resultEntity;

        /// <summary>
        /// 辅助器构造函数
        /// </summary>
        /// <param name="entity"></param>
        public EntityHelper(Entity entity)
        {
            // With only this constructor, the To methods work but the From methods have no target
            // object.
            _entity = entity;
        }

        /// <summary>
        /// 辅助器构造函数
        /// </summary>
        /// <param name="entity"></param>
        public EntityHelper(Entity entity, Entity entity1)
        {
            // The first entity supplies property names, types and outgoing values. The second
            // receives the parsed values and can be the same object.
            _entity = entity;
            _resultEntity = entity1;
        }

        #region Goto ToEntityString()
        /// <summary>
        /// 实体类辅助器：将实体类转换为字符串
        /// </summary>
        /// <returns></returns>
        public string ToEntityString()
        {
            if (_entity != null)
            {
                // Names and values are index-aligned, because GetColumnsAllValue fills each slot
                // by looking up the name at the same index.
                string[] strColArr = GetColumnsName();
                object[] objValArr = GetColumnsAllValue();
                StringBuilder strReturn = new StringBuilder(strColArr.Length);
                for (int i = 0; i < strColArr.Length; i++)
                {
                    // This branch tests the value's runtime type. FromEntityString tests the
                    // property's declared type instead.
                    if (objValArr[i] != null && objValArr[i].GetType().FullName == "System.Byte[]")  //为byte[]
                    {
                        strReturn.Append(strColArr[i] + ":" + Convert.ToBase64String((byte[])objValArr[i]) + "┋");

                    }
                    else if (objValArr[i] != null && objValArr[i].GetType().FullName == "System.Double")//为Double数值值
                    {
                        // "R" keeps every digit needed to parse back to the same double. For
                        // example, 1/3 is written as 0.3333333333333333 rather than the 15-digit
                        // default.
                        strReturn.Append(strColArr[i] + ":" + Convert.ToDouble(objValArr[i]).ToString("R") + "┋");
                    }
                    else
                    {
                        // Other values use their own ToString, and null writes an empty value. For
                        // Name="Ann", Photo={1,2} and Score=0.1 the output is
                        // "Name:Ann┋Photo:AQI=┋Score:0.1".
                        strReturn.Append(strColArr[i] + ":" + (objValArr[i] == null ? "" : objValArr[i]) + "┋");
                    }
                }

                // Drops the separator after the last pair. An entity with no public properties
                // gives "".
                return strReturn.ToString().TrimEnd(new char[] { '┋' });
            }
            else return null;
        }

        /// <summary>
        /// 实体类辅助器：将字符串转换为实体类
        /// </summary>
        /// <returns></returns>
        public Entity FromEntityString(string entityString)
        {
            if (string.IsNullOrEmpty(entityString))
            {
                return null;
            }

            // Types come from _entity while values are written into _resultEntity, so the
            // two-argument constructor must be used; with the one-argument constructor
            // _resultEntity is null.
            Type t1 = _entity.GetType();
            // Empty segments, such as the one between "┋┋", are discarded before parsing.
            string[] arr1 = entityString.Split(new char[] { '┋' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < arr1.Length; i++)
            {
                try
                {
                    // Only the first ':' splits the pair, so a value like "12:30" keeps its colon.
                    int linkIndex = arr1[i].IndexOf(':');

                    if (linkIndex == -1)
                    {
                        continue;
                    }

                    string a1 = arr1[i].Substring(0, linkIndex).Trim();
                    string v1 = arr1[i].Substring(linkIndex + 1);

                    // The lookup is by exact public property name. A name with no matching
                    // property returns null, and that pair is ignored.
                    PropertyInfo p1 = t1.GetProperty(a1);
                    if (p1 != null && v1 != null)
                    {
                        if (p1.PropertyType.FullName == "System.Byte[]") //为byte[]
                        {
                            p1.SetValue(_resultEntity, Convert.FromBase64String(v1), null);
                        }
                        else if (p1.PropertyType.FullName == "System.Double")//为Double数值
                        {
                            p1.SetValue(_resultEntity, Convert.ToDouble(v1), null);
                        }
                        else
                        {
                            // Each pair is converted inside its own try, so one value that cannot
                            // convert is skipped and the remaining properties are still set. The
                            // type's own converter also reads nullable, enum and Guid values; a type
                            // with none from string, such as object, still goes through ChangeType.
                            System.ComponentModel.TypeConverter c1 = System.ComponentModel.TypeDescriptor.GetConverter(p1.PropertyType);
                            p1.SetValue(_resultEntity, c1.CanConvertFrom(typeof(string)) ? c1.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, v1) : Convert.ChangeType(v1, p1.PropertyType, System.Globalization.CultureInfo.CurrentCulture), null);
                        }
                    }
                }
                catch
                {
                }
            }

            // Returns the object passed as the second constructor argument, changed in place.
            // Properties not named in the string, or whose value failed to convert, keep whatever
            // that object already held.
            return _resultEntity;
        }
        #endregion

        #region Goto ToJSON()
        /// <summary>
        /// 实体类辅助器：将实体类转换为字符串（byte[]为Base64String编码，double类型为"R"格式，值中的'替换为_x0027_）
        /// </summary>
        /// <returns></returns>
        public string ToJSON()
        {
            // Produces text like {'Name':'O_x0027_Neil','Score':'0.1'}. Every value, numbers
            // included, is quoted.
            if (_entity != null)
            {
                string[] strColArr = GetColumnsName();
                object[] objValArr = GetColumnsAllValue();
                StringBuilder strReturn = new StringBuilder(strColArr.Length);
                for (int i = 0; i < strColArr.Length; i++)
                {
                    if (objValArr[i] != null && objValArr[i].GetType().FullName == "System.Byte[]") //为byte[]
                    {
                        // Keys escape ',', ':' and '\'' and values escape ',', '\'' and '"', so the
                        // plain ',' between pairs and the quotes around each part stay
                        // unambiguous; e.g. "a,b" is written as 'a_x002C_b'.
                        strReturn.Append("'" + Common.ReplaceToJsonKey(strColArr[i]) + "':'" + Common.ReplaceToJsonValue(Convert.ToBase64String((byte[])objValArr[i])) + "',");//使用Base64String作为编码

                    }
                    else if (objValArr[i] != null && objValArr[i].GetType().FullName == "System.Double")  //为Double数值
                    {
                        strReturn.Append("'" + Common.ReplaceToJsonKey(strColArr[i]) + "':'" + Common.ReplaceToJsonValue(Convert.ToDouble(objValArr[i]).ToString("R")) + "',");
                    }
                    else
                    {
                        strReturn.Append("'" + Common.ReplaceToJsonKey(strColArr[i]) + "':'" + (objValArr[i] == null ? "" : Common.ReplaceToJsonValue((objValArr[i]).ToString())) + "',");
                    }
                }

                // The braces wrap the pairs after the last comma is removed. No properties gives
                // "{}".
                return "{" + strReturn.ToString().TrimEnd(new char[] { ',' }) + "}";
            }
            else return null;
        }

        /// <summary>
        /// 实体类辅助器：将字符串转换为实体类（byte[]用Base64String解码，double类型取值"R"，值中的_x0027_还原为'）
        /// </summary>
        /// <returns></returns>
        public Entity FromJSON(string entityJson)
        {
            if (string.IsNullOrEmpty(entityJson))
            {
                return null;
            }

            Type t1 = _entity.GetType();

            // Double quotes become single quotes so input quoted either way is handled the same
            // (ToJSON writes '"' in values as _x0022_, so those are kept); outer brackets, braces,
            // spaces and line breaks are trimmed first.
            string strHandle = entityJson.Trim(new char[] { ' ', '\r', '\n', '[', ']', '{', '}' }).Replace("\"", "'");

            // Splitting on ',' is safe for output from ToJSON, because commas inside keys and
            // values were written as _x002C_.
            string[] arr1 = strHandle.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < arr1.Length; i++)
            {
                try
                {
                    // As in FromEntityString, the first ':' separates key from value, and a
                    // segment without one is skipped.
                    int linkIndex = arr1[i].IndexOf(':');

                    if (linkIndex == -1)
                    {
                        continue;
                    }

                    // The key has spaces, quotes and line breaks trimmed before it is unescaped,
                    // so "'Name'" becomes Name.
                    string a1 = Common.ReplaceFromJsonKey(arr1[i].Substring(0, linkIndex).Trim(new char[] { ' ', '\'', '\r', '\n' }));
                    // Whitespace outside the quotes is trimmed first and then the quotes
                    // themselves. Spaces inside the quotes survive, so "' a '" gives " a ".
                    // Unescaping happens last, which lets an escaped ',' or ''' inside the value
                    // come back.
                    string v1 = Common.ReplaceFromJsonValue(arr1[i].Substring(linkIndex + 1).Trim(new char[] { ' ', '\r', '\n' }).Trim('\''));

                    PropertyInfo p1 = t1.GetProperty(a1);
                    if (p1 != null && v1 != null)
                    {
                        if (p1.PropertyType.FullName == "System.Byte[]") //为byte[]
                        {
                            // The Base64 text from ToJSON decodes back to the same bytes, for
                            // example "AQI=" to {1,2}.
                            p1.SetValue(_resultEntity, Convert.FromBase64String(v1), null);//使用Base64String方式解码
                        }
                        else if (p1.PropertyType.FullName == "System.Double")//为Double数值
                        {
                            p1.SetValue(_resultEntity, Convert.ToDouble(v1), null);
                        }
                        else
                        {
                            System.ComponentModel.TypeConverter c1 = System.ComponentModel.TypeDescriptor.GetConverter(p1.PropertyType);
                            p1.SetValue(_resultEntity, c1.CanConvertFrom(typeof(string)) ? c1.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, v1) : Convert.ChangeType(v1, p1.PropertyType, System.Globalization.CultureInfo.CurrentCulture), null);
                        }
                    }
                }
                catch
                {
                }
            }

            // As with FromEntityString, this is the second constructor argument, filled in place.
            return _resultEntity;
        }
        #endregion


        #region Goto Private Function
        /// <summary>
        /// 辅助器：获取Entity对应SQL数据库内的TableName
        /// </summary>
        /// <returns></returns>
        private string GetTableName()
        {
            // Uses the runtime type's simple name without namespace, so an instance of Shop.Order
            // gives "Order".
            return _entity.GetType().Name;
        }

        /// <summary>
        /// 辅助器：获取当前对象的所有Columns名称，返回值放置与数组中
        /// </summary>
        /// <returns></returns>
        private string[] GetColumnsName()
        {
            //取得实体类型的所有属性
            PropertyInfo[] p1 = _entity.GetType().GetProperties();

            //预备数据空间
            int p1Len = p1.Length;
            string[] strCols = new string[p1Len];
            for (int i = 0; i < p1Len; i++)
            {
                // The order here is the order GetProperties returned. GetColumnsAllValue and both
                // To methods rely on it.
                strCols[i] = p1[i].Name;
            }

            return strCols;
        }

        /// <summary>
        /// 辅助器：获取当前对象的所有Columns名称对应的Value，返回值放置与数组中
        /// </summary>
        /// <returns></returns>
        private object[] GetColumnsAllValue()
        {
            Type t1 = _entity.GetType();

            //取得实体类型的所有属性
            PropertyInfo[] p1 = _entity.GetType().GetProperties();

            //预备数据空间
            int p1Len = p1.Length;
            // Takes the names from GetColumnsName so that objReturn[i] holds the value of the
            // property named strColArr[i].
            string[] strColArr = GetColumnsName();
            object[] objReturn = new object[p1Len];
            for (int i = 0; i < p1.Length; i++)
            {
                PropertyInfo p2 = t1.GetProperty(strColArr[i]);
                // Reads the value from the first constructor argument. A null value is stored as
                // null, and the To methods write it as an empty value.
                objReturn[i] = p2.GetValue(_entity, null);
            }
            return objReturn;
        }
        #endregion
    }

    /// <summary>
    /// 实体类集合辅助器
    /// </summary>
    /// <typeparam name="Entity"></typeparam>
    public class EntitysHelper<Entity, Entitys> where Entitys : System.Collections.IList
    {
        void Test()
        {

        }
    }
}
