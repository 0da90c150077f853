// Stand-in for Unity's engine: the Android Java bridge. There is no Java VM off Android, so the
// calls fail as Unity's do on other platforms.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName) { throw new Exception("JNI: Java is not available on this platform"); }
        public T Get<T>(string fieldName) { throw new Exception("JNI: Java is not available on this platform"); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { throw new Exception("JNI: Java is not available on this platform"); }
        public T GetStatic<T>(string fieldName) { throw new Exception("JNI: Java is not available on this platform"); }
    }
}
