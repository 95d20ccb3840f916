// Stand-in for Silverlight's XmlXapResolver: resolves a relative file name against the installed
// application's folder, where the package's files lie.
using System;

namespace System.Xml
{
    public class XmlXapResolver : XmlUrlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return base.ResolveUri(baseUri ?? new Uri(AppContext.BaseDirectory), relativeUri);
        }
    }
}
