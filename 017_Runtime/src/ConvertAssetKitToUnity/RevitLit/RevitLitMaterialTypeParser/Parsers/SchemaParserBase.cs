/*
 * Declares an abstract contract for schema parsers: a schema name, tag keys, and a root token
 * taken from an appearance.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WelmeTor.UnityApp.Bridge.RevitLit
{
    public abstract class SchemaParserBase
    {
        public abstract string GetSchemaName();
        public abstract string[] GetTags();

        public abstract JToken GetParsingRootToken(JToken appearance);
    }
}
