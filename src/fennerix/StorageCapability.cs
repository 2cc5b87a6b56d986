/*
 * Builds a small set of capability tokens, each an empty Value object that is compared by
 * reference, so the shared static instances act as named flags. Insert adds a token only once,
 * Contains tests by identity, and the two Remove overloads take away a single token or every token
 * held by another set. PublicURL builds the set of both public URL tokens, and IsPublicURL reports
 * true when either one is present.
 */
using System.Collections.Generic;

namespace fennerix
{
  struct StorageCapability
  {
    /// <summary>
    /// Has no members, so identity is all a token carries; two different instances never count as
    /// equal.
    /// </summary>
    public class Value
    {
    }
    /// <summary>
    /// Being a struct, copies share this list, so Insert or Remove on a copy also change the
    /// original; PublicURL and Empty therefore give a new set on each call.
    /// </summary>
    private readonly List<Value> m_values;
    /// <summary>
    /// Each token is created once, when the type is initialized, and every caller then shares the
    /// same instance.
    /// </summary>
    static Value m_permission = new Value();
    static Value m_publicInsecureURL = new Value();
    static Value m_publicSecureURL = new Value();
    static Value m_defaultsPublicSecureURL = new Value();
    public static Value Permission {
      get {
        return m_permission;
      }
    }
    public static Value PublicInsecureURL {
      get {
        return m_publicInsecureURL;
      }
    }
    public static Value PublicSecureURL {
      get {
        return m_publicSecureURL;
      }
    }
    public static Value DefaultsPublicSecureURL {
      get {
        return m_defaultsPublicSecureURL;
      }
    }
    public static StorageCapability PublicURL {
      get {
        return BuildPublic();
      }
    }
    public static StorageCapability Empty {
      get {
        return new StorageCapability(null);
      }
    }
    /// <summary>
    /// Gives {PublicInsecureURL, PublicSecureURL}; Permission and DefaultsPublicSecureURL are not
    /// included.
    /// </summary>
    private static StorageCapability BuildPublic() {
      var capability = new StorageCapability(null);
      capability.Insert(PublicInsecureURL);
      capability.Insert(PublicSecureURL);
      return capability;
    }
    /// <summary>
    /// Passing null gives an empty set; otherwise the set starts with that one token.
    /// </summary>
    public StorageCapability(Value? value) {
      m_values = new List<Value>();
      if(value != null) {
        m_values.Add(value!);
      }
    }
    public bool Contains(Value value) {
      return m_values.Exists((item) => item == value);
    }
    /// <summary>
    /// Skipping tokens already present keeps each token at most once, so one Remove call is enough
    /// to take it out.
    /// </summary>
    public void Insert(Value value) {
      if (!Contains(value)) {
        m_values.Add(value);
      }
    }
    public void Remove(StorageCapability removeCapabilities) {
      // A lambda inside a struct cannot use this, so the list is copied into a local first. Tokens
      // that are not held are ignored.
      var values = m_values;
      removeCapabilities.m_values.ForEach((value) => {
        values.Remove(value);
      });
    }
    public void Remove(Value value) {
      m_values.Remove(value);
    }
  }
  static class StorageCapabilityExtensions
  {
    /// <summary>
    /// A set holding only PublicSecureURL returns true; a set holding only Permission returns
    /// false.
    /// </summary>
    public static bool IsPublicURL(this StorageCapability capability) {
      return capability.Contains(StorageCapability.PublicInsecureURL) || capability.Contains(StorageCapability.PublicSecureURL);
    }
  }
}
