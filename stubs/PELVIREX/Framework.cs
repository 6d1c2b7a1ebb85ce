// Stand-in for the maker's framework PELVIREX: its delegates, Async, CommonManager and Extensions.
using System;
using System.Threading.Tasks;

namespace PELVIREX
{
    public delegate void VoidMethod();
    public delegate void BoolMethod(bool value);
    public delegate void ObjectMethod(object value);
    public delegate void StringMethod(string value);
    public delegate void FloatMethod(float value);
    public delegate void BytesObjMethod(byte[] bytes, object value);
    public delegate void BoolBytesMethod(bool success, byte[] bytes);
    public delegate void BoolObjectMethod(bool success, object value);
    public delegate void ProgressMethod(float fraction, int count, int all);

    public static class Async
    {
        public delegate object MethodToDo(object argument);

        // the work's failure gives no result
        public static void OperationToDo(MethodToDo method, object argument, ObjectMethod done)
        {
            object result = null;
            try
            {
                result = method(argument);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log(e.Message);
            }
            done(result);
        }
    }

    public static class CommonManager
    {
        public static void Coroutine(VoidMethod method, float seconds)
        {
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(task => method());
        }

        public static string GetUniqueString()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public static class Extensions
    {
        public static string RepairSeparators(string text)
        {
            return text.Replace("\\\\", "/");
        }
    }
}
