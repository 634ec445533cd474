// Namespaces that the format's files name in usings and that hold nothing of their own.
namespace WelmeTor.Format.Extensions { }
namespace WelmeTor.Format.AR { }
