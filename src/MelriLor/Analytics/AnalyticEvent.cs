/*
 * Builds a named analytics event by collecting attributes in a dictionary through chained Add
 * calls, each returning the same instance, and Send then passes it to Analytics.Send. Adding a
 * name that is already there overwrites the earlier value. Null or empty strings are logged and
 * left out.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.Analytics
{
    public class AnalyticEvent
    {
        public Dictionary<string, IConvertible> Attributes = new Dictionary<string, IConvertible>();

        public AnalyticEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public AnalyticEvent AddString(string name, string Value)
        {
            if (string.IsNullOrEmpty(Value))
            {
                Log.Error("{0} value was null - Ignoring", name);
                return this;
            }
            Attributes[name] = Value;
            return this;
        }

        public AnalyticEvent AddInt(string name, int Value)
        {
            Attributes[name] = Value;
            return this;
        }

        public AnalyticEvent AddFloat(string name, float Value)
        {
            Attributes[name] = Value;
            return this;
        }

        public AnalyticEvent Add<T>(string name, T value) where T : IConvertible
        {
            if (typeof(T) == typeof(string))
            {
                // For string, this check runs before the general null test, so a null or empty
                // string is skipped and never stored as default(T).
                if (value == null || value.ToString() == string.Empty)
                {
                    Log.Error("{0} value was null", name);
                    return this;
                }
            }

            if (value == null)
            {
                // For a reference type, default(T) is null, so the entry keeps a null value, which
                // Send later logs.
                Attributes[name] = default(T);
                return this;
            }
            else
            {
                Attributes[name] = value;
                return this;
            }
        }

        public void Send()
        {
            // Null values are only logged here, and the event is still sent with them.
            foreach (var pair in Attributes)
            {
                if (pair.Value == null)
                {
                    Log.Error("{0} had a null value.", pair.Key);
                }
            }

            Analytics.Send(this);
        }
    }
}
