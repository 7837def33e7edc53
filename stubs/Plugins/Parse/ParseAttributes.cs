// Stand-in for the Parse SDK's ParseClassName and ParseFieldName attributes: the server class of a ParseObject subclass, and the server field of a property.
using System;

namespace Parse
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ParseClassNameAttribute : Attribute
    {
        public ParseClassNameAttribute(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ParseFieldNameAttribute : Attribute
    {
        public ParseFieldNameAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }
}

// Parse.Internal: imported by the scripts; nothing in it is called.
namespace Parse.Internal { }
