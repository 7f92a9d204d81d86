// Stand-in for the Android platform (ads, billing, analytics; no device here): the Java class
// "com.unity3d.android.CallMethod" that the game calls with UnityCall. Each call is printed with
// its arguments. A purchase request (39, Pay) is answered as unpaid: a PayResult message (40) with
// intValue 0 goes to the "SDKMsgHandle" object in the next frame, as UnitySendMessage would
// deliver it. Other calls get no answer. It never answers a purchase as paid.
using System;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class AndroidJavaClass : IDisposable
    {
        /// <summary>Where the calls are printed (stand-in only).</summary>
        public static TextWriter Output = Console.Out;

        const int Pay = 39, PayResult = 40;
        readonly string className;

        public AndroidJavaClass(string className) { this.className = className; }

        /// <summary>Releases the Java reference; the stand-in holds none.</summary>
        public void Dispose() { }

        public void CallStatic(string methodName, params object[] args)
        {
            Output.WriteLine("[android] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
            if (methodName == "UnityCall" && args.Length == 2 && args[0] is int id && id == Pay)
            {
                string sku = string.Empty;
                using (JsonDocument doc = JsonDocument.Parse((string)args[1]))
                    if (doc.RootElement.TryGetProperty("stringValue", out JsonElement s)) sku = s.GetString();
                string answer = JsonSerializer.Serialize(new { ID = PayResult, intValue = 0, stringValue = sku });
                UnitySendMessage("SDKMsgHandle", "OnSDKMessage", answer);
            }
        }

        /// <summary>What the platform's UnityPlayer.UnitySendMessage does: the named active object
        /// gets the message at the start of the next frame.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string message)
        {
            Engine.Post(() =>
            {
                Output.WriteLine("[android] -> " + objectName + "." + methodName + "(" + message + ")");
                GameObject target = GameObject.Find(objectName);
                if (target == null) Debug.LogWarning("UnitySendMessage: no object " + objectName);
                else target.SendMessage(methodName, message);
            });
        }
    }
}
