// Stand-in, not the real library: the XML-RPC client library that SubtitleClient uses is not served
// by NuGet here. This stub has only the members the program calls and does real XML-RPC over HTTP:
// a call on the proxy becomes a methodCall POSTed to Url, and the methodResponse is mapped back onto
// the method's return type; a fault raises an exception.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security;
using System.Text;
using System.Xml;

namespace CookComputing.XmlRpc
{
    /// <summary>
    /// The settings of a proxy made by XmlRpcProxyGen.
    /// </summary>
    public interface IXmlRpcProxy
    {
        string Url { get; set; }

        bool KeepAlive { get; set; }
    }

    public static class XmlRpcProxyGen
    {
        /// <summary>
        /// Makes a proxy for the interface T: each method is called on the server by its own name.
        /// </summary>
        public static T Create<T>()
        {
            return (T)new XmlRpcProxy(typeof(T)).GetTransparentProxy();
        }
    }

    internal sealed class XmlRpcProxy : RealProxy
    {
        private string url;
        private bool keepAlive = true;

        internal XmlRpcProxy(Type type) : base(type)
        {
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object result = null;
            // Every method other than the Url and KeepAlive accessors is sent under its own CLR
            // name in this stub, which ignores attributes; the library takes the remote name from
            // an XmlRpcMethod attribute.
            switch (method.Name)
            {
                case "get_Url": result = url; break;
                case "set_Url": url = (string)call.InArgs[0]; break;
                case "get_KeepAlive": result = keepAlive; break;
                case "set_KeepAlive": keepAlive = (bool)call.InArgs[0]; break;
                default:
                    try
                    {
                        result = Call(method, call.InArgs);
                    }
                    catch (Exception ex)
                    {
                        return new ReturnMessage(ex, call);
                    }
                    break;
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }

        private object Call(MethodInfo method, object[] args)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><methodCall><methodName>");
            xml.Append(SecurityElement.Escape(method.Name)).Append("</methodName><params>");
            foreach (object arg in args)
            {
                xml.Append("<param>");
                WriteValue(xml, arg);
                xml.Append("</param>");
            }
            xml.Append("</params></methodCall>");
            byte[] body = Encoding.UTF8.GetBytes(xml.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.KeepAlive = keepAlive;
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            XmlDocument response = new XmlDocument();
            using (WebResponse webResponse = request.GetResponse())
            using (Stream stream = webResponse.GetResponseStream())
                response.Load(stream);

            XmlElement fault = (XmlElement)response.SelectSingleNode("/methodResponse/fault/value");
            if (fault != null)
            {
                Hashtable faultStruct = (Hashtable)ReadValue(fault, typeof(Hashtable));
                // This stub reports a server fault as a plain Exception whose message holds the
                // code and string. The library raises XmlRpcFaultException, which carries
                // FaultCode and FaultString as properties.
                throw new Exception(string.Format("XML-RPC fault {0}: {1}", faultStruct["faultCode"], faultStruct["faultString"]));
            }
            return ReadValue((XmlElement)response.SelectSingleNode("/methodResponse/params/param/value"), method.ReturnType);
        }

        private static void WriteValue(StringBuilder xml, object value)
        {
            xml.Append("<value>");
            if (value == null || value is string)
                xml.Append("<string>").Append(SecurityElement.Escape((string)value ?? string.Empty)).Append("</string>");
            else if (value is bool)
                xml.Append("<boolean>").Append((bool)value ? "1" : "0").Append("</boolean>");
            else if (value is int || value is short || value is byte)
                xml.Append("<int>").Append(System.Convert.ToInt32(value)).Append("</int>");
            else if (value is double || value is float || value is long)
                xml.Append("<double>").Append(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture)).Append("</double>");
            else if (value is byte[])
                xml.Append("<base64>").Append(System.Convert.ToBase64String((byte[])value)).Append("</base64>");
            else if (value is IDictionary)
            {
                xml.Append("<struct>");
                foreach (DictionaryEntry entry in (IDictionary)value)
                    WriteMember(xml, entry.Key.ToString(), entry.Value);
                xml.Append("</struct>");
            }
            else if (value is IEnumerable)
            {
                xml.Append("<array><data>");
                foreach (object item in (IEnumerable)value)
                    WriteValue(xml, item);
                xml.Append("</data></array>");
            }
            else
            {
                xml.Append("<struct>");
                foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    WriteMember(xml, field.Name, field.GetValue(value));
                foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (property.CanRead && property.GetIndexParameters().Length == 0)
                        WriteMember(xml, property.Name, property.GetValue(value, null));
                xml.Append("</struct>");
            }
            xml.Append("</value>");
        }

        private static void WriteMember(StringBuilder xml, string name, object value)
        {
            xml.Append("<member><name>").Append(SecurityElement.Escape(name)).Append("</name>");
            WriteValue(xml, value);
            xml.Append("</member>");
        }

        /// <summary>
        /// Maps a value element onto the type: strings, numbers, booleans, base64, arrays, and structs
        /// onto a Hashtable or onto fields and properties of the same name.
        /// </summary>
        private static object ReadValue(XmlElement value, Type type)
        {
            XmlElement typed = value.FirstChild as XmlElement;
            string kind = typed == null ? "string" : typed.Name;
            string text = typed == null ? value.InnerText : typed.InnerText;
            switch (kind)
            {
                case "array":
                    XmlNodeList items = typed.SelectNodes("data/value");
                    Type itemType = type.IsArray ? type.GetElementType() : typeof(object);
                    Array array = Array.CreateInstance(itemType, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        array.SetValue(ReadValue((XmlElement)items[i], itemType), i);
                    return array;
                case "struct":
                    if (type == typeof(object) || typeof(IDictionary).IsAssignableFrom(type))
                    {
                        Hashtable table = new Hashtable();
                        foreach (XmlElement member in typed.SelectNodes("member"))
                            table[member["name"].InnerText] = ReadValue(member["value"], typeof(object));
                        return table;
                    }
                    object target = Activator.CreateInstance(type);
                    foreach (XmlElement member in typed.SelectNodes("member"))
                    {
                        string name = member["name"].InnerText;
                        FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                        PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                        if (field != null)
                            field.SetValue(target, ReadValue(member["value"], field.FieldType));
                        else if (property != null && property.CanWrite)
                            property.SetValue(target, ReadValue(member["value"], property.PropertyType), null);
                    }
                    return target;
                case "base64":
                    byte[] bytes = System.Convert.FromBase64String(text);
                    return type == typeof(string) ? Encoding.UTF8.GetString(bytes) : (object)bytes;
                case "boolean":
                    return ConvertTo(text == "1", type);
                case "int":
                case "i4":
                    return ConvertTo(int.Parse(text, CultureInfo.InvariantCulture), type);
                case "double":
                    return ConvertTo(double.Parse(text, CultureInfo.InvariantCulture), type);
                case "nil":
                    return null;
                default:
                    return ConvertTo(text, type);
            }
        }

        private static object ConvertTo(object value, Type type)
        {
            if (type == typeof(object) || type.IsInstanceOfType(value))
                return value;
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
