// Stands in for the DeltaDNA analytics SDK (namespace DeltaDNA: Singleton<T>, SDK, EventBuilder,
// ProductBuilder). Nothing is sent anywhere: each triggered event is kept in SDK.Events with the
// parameters the game built, for the start and the tests to read.
using System.Collections.Generic;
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
        // every event triggered, in order: its name and the parameters as built
        public static List<KeyValuePair<string, EventBuilder>> Events = new List<KeyValuePair<string, EventBuilder>>();
        public static string EnvironmentKey;

        public void Init(string envKey, string collectURL, string engageURL)
        {
            EnvironmentKey = envKey;
        }

        public void TriggerEvent(string eventName, EventBuilder eventParams)
        {
            Events.Add(new KeyValuePair<string, EventBuilder>(eventName, eventParams));
        }
    }

    public class EventBuilder
    {
        // values as given: numbers, strings, bools, nested EventBuilders and ProductBuilders
        public Dictionary<string, object> Params = new Dictionary<string, object>();

        public EventBuilder AddParam(string key, object value)
        {
            Params[key] = value;
            return this;
        }
    }

    public class ProductBuilder
    {
        public class Product
        {
            public string Name;
            public string Type;
            public int Amount;
        }

        public Product RealCurrency;
        public List<Product> VirtualCurrencies = new List<Product>();
        public List<Product> Items = new List<Product>();

        public ProductBuilder AddRealCurrency(string type, int amount)
        {
            RealCurrency = new Product { Type = type, Amount = amount };
            return this;
        }

        public ProductBuilder AddVirtualCurrency(string name, string type, int amount)
        {
            VirtualCurrencies.Add(new Product { Name = name, Type = type, Amount = amount });
            return this;
        }

        public ProductBuilder AddItem(string name, string type, int amount)
        {
            Items.Add(new Product { Name = name, Type = type, Amount = amount });
            return this;
        }
    }
}
