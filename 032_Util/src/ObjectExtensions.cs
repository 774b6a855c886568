/*
 * Runs an action on any object and returns that same object, so it can be configured inline.
 */
using Shared;
using System;

namespace Util
{
    public static class ObjectExtensions
    {
        public static T Apply<T>(this T obj, Action<T> action)
        {
            action(obj); return obj;
        }
    }
}
