/*
 * Collects validation errors per key together with one general message, and exposes the keyed
 * errors read-only through IReadOnlyDictionary. IsValid is true only while there is no non-empty
 * general message and no keyed error; Clear resets both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace JalvaTro.Core.ApiService
{
    public class ValidationDictionary : IReadOnlyDictionary<string, string>,
        IEnumerable<KeyValuePair<string, string>>
    {

        Dictionary<string, string> errors = new Dictionary<string, string>();

        /// <summary>
        /// A missing key throws KeyNotFoundException, so use TryGetValue or ContainsKey first.
        /// </summary>
        public string this[string key] => errors[key];

        public bool HasErrorMessage => !string.IsNullOrEmpty(ErrorMessage);
        public bool HasErrors => errors.Any();
        public bool IsValid => !HasErrorMessage && !HasErrors;
        public string ErrorMessage { get; private set; }
        public IEnumerable<string> Keys => errors.Keys;
        public IEnumerable<string> Values => errors.Values;
        public int Count => errors.Count;

        public bool ContainsKey(string key)
        {
            return errors.ContainsKey(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return errors.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return errors.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return errors.GetEnumerator();
        }

        /// <summary>
        /// A repeated key keeps the earlier text: AddError("Name","a") then AddError("Name","b")
        /// stores "a" and "b" separated by Environment.NewLine.
        /// </summary>
        public void AddError(string key, string text)
        {
            string oldMessage;
            oldMessage = errors.TryGetValue(key, out oldMessage)
              ? errors[key] + Environment.NewLine + text
              : text;
            errors[key] = oldMessage;
        }

        public void AddError<T>(Expression<Func<T, object>> key, string text)
        {
        }

        public void Clear()
        {
            ErrorMessage = null;
            errors.Clear();
        }

        public void AddMessage(string message)
        {
            // The first message after construction or Clear gets no leading newline, since
            // ErrorMessage is still null; later messages are joined with Environment.NewLine.
            ErrorMessage = ErrorMessage 
                           + (ErrorMessage != null ? Environment.NewLine : null) + message;
        }

    }
}
