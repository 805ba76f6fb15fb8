// Stand-in for UnityEngine.Assertions: Assert checks that throw AssertionException or log an error.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        /// <summary>When set, a failed check throws AssertionException; otherwise it is logged as an error.</summary>
        public static bool raiseExceptions;

        /// <summary>
        /// Unity builds these checks only with UNITY_ASSERTIONS and starts raiseExceptions as true;
        /// here every check runs and, by default, a failure is only logged as an error.
        /// </summary>
        static void Check(bool ok, string message, string userMessage)
        {
            if (ok) return;
            var e = new AssertionException("Assertion failure. " + message, userMessage);
            if (raiseExceptions) throw e;
            Debug.LogError(e.Message);
        }

        public static void IsTrue(bool condition, string message = null) => Check(condition, "Value was False", message);
        public static void IsFalse(bool condition, string message = null) => Check(!condition, "Value was True", message);
        public static void AreEqual<T>(T expected, T actual, string message = null) =>
            Check(EqualityComparer<T>.Default.Equals(actual, expected), "Values are not equal.\nExpected: " + expected + " == " + actual, message);
        public static void AreNotEqual<T>(T expected, T actual, string message = null) =>
            Check(!EqualityComparer<T>.Default.Equals(actual, expected), "Values are equal.\nExpected: " + expected + " != " + actual, message);
        public static void IsNotNull(object value, string message = null) => Check(value is Object o ? (bool)o : value != null, "Value was Null", message);
    }
}
