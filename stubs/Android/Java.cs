// Stand-in for Mono.Android's Java.Util.Locale: the default locale comes from the process's LC_ALL or LANG, as the JVM's does.
using System;

namespace Java.Util
{
    public class Locale
    {
        private readonly string _name;

        private Locale(string name) => _name = name;

        public static Locale Default
        {
            get
            {
                var name = (Environment.GetEnvironmentVariable("LC_ALL") is string all && all != "" ? all : Environment.GetEnvironmentVariable("LANG") ?? "")
                    .Split('.', '@')[0];
                return new Locale(name == "" || name == "C" || name == "POSIX" ? "en_US" : name);
            }
        }

        public override string ToString() => _name;
    }
}
