// Stands in for the DeltaDNA analytics SDK (namespace DeltaDNA: Singleton<T>, SDK, EventBuilder,
// ProductBuilder). Nothing is sent anywhere: the game's events and what it builds for them are
// taken and dropped.
using UnityEngine;

namespace DeltaDNA
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        // As DeltaDNA does: the first use makes an object holding the one component.
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }

    public class SDK : Singleton<SDK>
    {
        public void Init(string envKey, string collectURL, string engageURL)
        {
        }

        public void TriggerEvent(string eventName, EventBuilder eventParams)
        {
        }
    }

    public class EventBuilder
    {
        public EventBuilder AddParam(string key, object value)
        {
            return this;
        }
    }

    public class ProductBuilder
    {
        public ProductBuilder AddRealCurrency(string type, int amount)
        {
            return this;
        }

        public ProductBuilder AddVirtualCurrency(string name, string type, int amount)
        {
            return this;
        }

        public ProductBuilder AddItem(string name, string type, int amount)
        {
            return this;
        }
    }
}
