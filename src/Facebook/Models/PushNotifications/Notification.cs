using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Facebook.Models.PushNotifications
{
    [XmlType(AnonymousType = true, Namespace = "WPNotification")]
    [XmlRoot(Namespace = "WPNotification", IsNullable = false)]
    [GeneratedCode("xsd", "4.0.30319.17613")]
    [DebuggerStepThrough]
    public class Notification
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Number { get; set; }
    }
}
