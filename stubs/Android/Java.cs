// Stand-in for the Java.Lang / Java.IO bindings of Mono.Android: the base object every Android
// callback derives from, Java's File and the Class lookup used by span queries.
using System;

namespace Java.Lang
{
	public interface ICharSequence
	{
	}

	public class Object : IDisposable
	{
		public IntPtr Handle => IntPtr.Zero;

		public virtual void Dispose()
		{
		}
	}

	public sealed class Class
	{
		public Type Type { get; }

		private Class(Type type) => Type = type;

		public static Class FromType(Type type) => new Class(type);
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public static readonly string Separator = "/";

		private readonly string _path;

		public File(string path) => _path = path;

		public string Path => _path;

		public string AbsolutePath => System.IO.Path.GetFullPath(_path);

		public bool Exists() => System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);

		public bool Mkdirs()
		{
			System.IO.Directory.CreateDirectory(_path);
			return true;
		}

		public override string ToString() => _path;
	}

	public class FileDescriptor : Java.Lang.Object
	{
		public FileDescriptor(string path) => Path = path;

		public string Path { get; }
	}
}
