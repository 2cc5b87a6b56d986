/*
 * Tests for the JSON reader and writer, EncodeDecodePassword, the ordering of DispatchQueue.Main,
 * and StringManager lookups in both languages. Tests that change the thread culture restore it in
 * finally blocks. The dispatch test starts the full program through ProgramRun so that a main
 * queue and its message loop exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace fennerix.Tests.App
{
	/// <summary>
	/// DispatchQueue.Main and the language are process-wide, so these run apart from the other
	/// classes that set them (same collection).
	/// </summary>
	[Collection("DispatchQueue.Main")]
	public class FoundationTests
	{
		[Fact]
		public void JSONReadsWhatItWrites()
		{
			// Tabs between tokens, a \u escape, an exponent without a fraction and a pretty-printed
			// array, read where the culture writes numbers with a decimal comma.
			var text = "{\"s\": \"a \\\"q\\\" \\\\ /\\n\\t日本\\u004C\",\t\"i\": -42, \"d\": 1.5, \"e\": 1e5, \"big\": 3000000000, \"t\": true, \"f\": false, \"n\": null,\n \"o\": {\"a\": [\n\t1 ,\n\t\"x\",\n\t{\"k\": [ ]}\n]}}";
			var culture = Thread.CurrentThread.CurrentCulture;
			// German writes 1.5 as 1,5, so both reading and writing must not depend on the current
			// culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			JSON json, again;
			try {
				json = new JSON(new Lib.Data(text));
				// The written text is parsed again; the assertion that follows shows that writing
				// it once more gives the same text.
				again = new JSON(new Lib.Data(json.ToString()));
			} finally {
				Thread.CurrentThread.CurrentCulture = culture;
			}
			Assert.Equal(json.ToString(), again.ToString());
			Assert.Equal("a \"q\" \\ /\n\t日本L", again["s"].String());
			Assert.Equal(-42, again["i"].Int());
			Assert.Equal(1.5, again["d"].Double());
			Assert.Equal(100000.0, again["e"].Double());
			// 3000000000 exceeds the int range and is read back as a double.
			Assert.Equal(3000000000.0, again["big"].Double());
			Assert.True(again["t"].Bool());
			Assert.False(again["f"].Bool());
			// A JSON null and a missing key both give null from AsValue, unlike the indexer, which
			// throws.
			Assert.Null(again.AsValue("n"));
			Assert.Null(again.AsValue("missing"));
			var list = again["o"]["a"].ToList();
			Assert.Equal(3, list.Count);
			Assert.Equal(1, list[0].Int());
			Assert.Equal("x", list[1].String());
			Assert.Empty(list[2]["k"]);

			// What the history store writes: objects built from string maps and lists.
			var built = new JSON(new Dictionary<string, JSON> {
				{ "histories", new JSON(new List<JSON> { new JSON(new Lib.StringMap { { "id", "1" }, { "nid", null } }) }) },
			});
			// A null entry in the string map becomes a JSON null, and the output is compact with
			// no spaces.
			Assert.Equal("{\"histories\":[{\"id\":\"1\",\"nid\":null}]}", built.ToString());
		}

		[Fact]
		public void JSONReportsWhereAndWhatIsWrong()
		{
			var error = Assert.Throws<InvalidJSONException>(() => new JSON(new Lib.Data("{\"a\": 1,\n  \"b\": x}")));
			Assert.Equal(1, error.Line);
			Assert.Equal(7, error.Column);
			// An array at the top level is refused; only an object is accepted here.
			Assert.Throws<InvalidJSONException>(() => new JSON(new Lib.Data("[1]")));

			var json = new JSON(new Lib.Data("{\"s\": \"1\", \"i\": 1}"));
			// Strict accessors throw on a type mismatch or missing key, while AsString and AsInt
			// return null.
			Assert.Throws<InvalidJSONException>(() => json["s"].Int());
			Assert.Throws<InvalidJSONException>(() => json["i"].String());
			Assert.Throws<InvalidJSONException>(() => json["none"]);
			Assert.Null(json["i"].AsString());
			Assert.Null(json["s"].AsInt());
		}

		[Fact]
		public void EncodeDecodePasswordRoundTrips()
		{
			var secret = "pa<ss> &\"wörd\" 秘密\n";
			// Without a seed, Encode gives the same text every time.
			Assert.Equal(EncodeDecodePassword.Encode(secret), EncodeDecodePassword.Encode(secret));
			var encoded1 = EncodeDecodePassword.Encode(secret, 1);
			var encoded2 = EncodeDecodePassword.Encode(secret, 65535);
			// Seeds 1 and 65535 give different encodings, yet each one decodes to the same secret.
			Assert.NotEqual(encoded1, encoded2);
			foreach (var encoded in new[] { EncodeDecodePassword.Encode(secret), encoded1, encoded2 }) {
				Assert.DoesNotContain(secret, encoded);
				// Every encoded character is printable ASCII, not a space, and none of < > & " ',
				// whatever the secret holds.
				Assert.True(encoded.All(ch => ch > ' ' && ch < 0x7F && "<>&\"'".IndexOf(ch) < 0), encoded);
				Assert.Equal(secret, EncodeDecodePassword.Decode(encoded));
			}
			Assert.Equal("", EncodeDecodePassword.Decode(EncodeDecodePassword.Encode("", 7)));
		}

		[Fact]
		public void EncodeDecodePasswordRefusesBadInput()
		{
			var encoded = EncodeDecodePassword.Encode("secret", 1234);
			// Replaces the fourth character with a different letter; Decode must notice this and
			// return null rather than throw.
			var changed = (encoded[3] == 'A' ? "B" : "A");
			Assert.Null(EncodeDecodePassword.Decode(encoded.Substring(0, 3) + changed + encoded.Substring(4)));
			Assert.Null(EncodeDecodePassword.Decode("plain text"));
			Assert.Null(EncodeDecodePassword.Decode(""));
			Assert.Null(EncodeDecodePassword.Decode(null));
		}

		/// <summary>
		/// Async posts never run inline, so "after posting" comes first. The Sync call from another
		/// thread waits until the UI thread runs it, and WaitFor pumps the loop that executes all
		/// three on the UI thread in posting order.
		/// </summary>
		[Fact]
		public void DispatchQueueAsyncRunsLaterOnTheUIThreadInOrder()
		{
			ProgramRun.Run(application => {
				var uiThreadID = Thread.CurrentThread.ManagedThreadId;
				var order = new List<string>();
				var threads = new List<int>();
				Action<string> record = name => { order.Add(name); threads.Add(Thread.CurrentThread.ManagedThreadId); };
				DispatchQueue.Main.Async(() => record("a"));
				DispatchQueue.Main.Async(() => record("b"));
				order.Add("after posting");
				new Thread(() => DispatchQueue.Main.Sync(() => record("sync"))).Start();
				Assert.True(ProgramRun.WaitFor(() => order.Count == 4));
				Assert.Equal(new[] { "after posting", "a", "b", "sync" }, order);
				Assert.All(threads, id => Assert.Equal(uiThreadID, id));
			});
		}

		[Fact]
		public void StringManagerLooksUpBothLanguages()
		{
			var strings = StringManager.Instance;
			// The map replaces the @ACCOUNT placeholder in the looked-up text.
			var replaces = new Lib.StringMap { { "@ACCOUNT", "bk" } };
			Assert.Equal("bk has been connected", strings.Get(Language.En, StringID.notifyAccountConnected, replaces));
			Assert.Equal("bk に接続しました", strings.Get(Language.Ja, StringID.notifyAccountConnected, replaces));
			Assert.Equal("", strings.Get(Language.Ja, StringID.empty));
			// A success code has no message, so the lookup gives null.
			Assert.Null(strings.Get(StorageErrorNS.Code.Success));
			// Every StringID must have a text in English and in Japanese.
			foreach (StringID id in Enum.GetValues(typeof(StringID))) {
				Assert.NotNull(strings.Get(Language.En, id));
				Assert.NotNull(strings.Get(Language.Ja, id));
			}

			// Language System follows the user's UI culture.
			var culture = Thread.CurrentThread.CurrentUICulture;
			try {
				// With Language.System, each lookup follows the thread's current UI culture, as
				// the two switches below show.
				SystemInfos.SetLanguage(Language.System);
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
				Assert.Equal("キャンセル", strings.Get(StringID.cancelButtonTitle));
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
				Assert.Equal("Cancel", strings.Get(StringID.cancelButtonTitle));
			} finally {
				Thread.CurrentThread.CurrentUICulture = culture;
			}
		}
	}
}
