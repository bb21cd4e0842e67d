// Stands in for Firebase (FirebaseApp, DependencyStatus, Crashlytics, FirebaseAnalytics, Parameter): records what it is given, no network.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public class FirebaseApp
    {
        private static readonly FirebaseApp defaultInstance = new FirebaseApp();

        public static FirebaseApp DefaultInstance
        {
            get { return defaultInstance; }
        }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            // Always reports Available at once, without checking anything, unlike Firebase, which
            // checks the device's dependencies asynchronously and can report them missing.
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Crashlytics
{
    /// <summary>Keeps the logged exceptions and custom keys until Simulation.Reset.</summary>
    public static class Crashlytics
    {
        public static readonly List<Exception> LoggedExceptions = new List<Exception>();

        public static readonly Dictionary<string, string> CustomKeys = new Dictionary<string, string>();

        static Crashlytics()
        {
            Simulation.WasReset += () =>
            {
                LoggedExceptions.Clear();
                CustomKeys.Clear();
            };
        }

        public static void LogException(Exception exception)
        {
            LoggedExceptions.Add(exception);
        }

        public static void SetCustomKey(string key, string value)
        {
            CustomKeys[key] = value;
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, long parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Value = parameterValue;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    /// <summary>Keeps the logged events until Simulation.Reset.</summary>
    public static class FirebaseAnalytics
    {
        public static readonly List<(string Name, Parameter[] Parameters)> LoggedEvents = new List<(string Name, Parameter[] Parameters)>();

        static FirebaseAnalytics()
        {
            Simulation.WasReset += () => LoggedEvents.Clear();
        }

        public static void LogEvent(string name)
        {
            LoggedEvents.Add((name, new Parameter[0]));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            LoggedEvents.Add((name, parameters));
        }
    }
}
