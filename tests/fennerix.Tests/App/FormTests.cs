/*
 * Tests for the program's Form base class and its owner-drawn list. The dialog tests use
 * ShowDialog with a result callback: it returns at once, disables the owner, and reports the
 * result only when CloseModal or Escape ends the dialog. Confirm answers through MessageBoxForm,
 * the static CalcFormRect clamps a centred rectangle to the screen, and TestList backs
 * OwnerDrawListView with a plain string list. Each UI test hands its body to Run, which uses a
 * fresh STA thread, disposes every open form and rethrows any failure. Since nothing blocks, Pump
 * must run between a step and the assertions on its effects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;
using WinForms = System.Windows.Forms;

namespace fennerix.Tests.App
{
    /// <summary>
    /// The base form's non-blocking dialogs and message boxes, and the owner-drawn virtual list
    /// every list view of the program rests on. Each test runs on its own UI thread.
    /// </summary>
    [Collection("App")]
    public class FormTests
    {
        /// <summary>
        /// The result stays null while the dialog is open, so the callback fires only on closing,
        /// and at that moment the owner is enabled again.
        /// </summary>
        [Fact]
        public void ShowDialogDisablesTheOwnerUntilTheDialogClosesWithItsResult()
        {
            Run(() => {
                var owner = new Form();
                owner.Show();
                var dialog = new Form();
                WinForms.DialogResult? result = null;
                dialog.ShowDialog(owner, r => result = r);
                // Without pumping, the dialog's show and the owner's disabling may not have been
                // processed yet.
                Pump();
                Assert.True(dialog.Visible);
                Assert.False(owner.Enabled);
                Assert.Null(result);

                dialog.CloseModal(WinForms.DialogResult.OK);
                Pump();
                Assert.True(owner.Enabled);
                Assert.Equal(WinForms.DialogResult.OK, result);
            });
        }

        /// <summary>
        /// Two boxes in a row on one owner: Retry in a RetryCancel box yields true, and the last
        /// button of Confirm's default buttons yields false, giving [true, false].
        /// </summary>
        [Fact]
        public void ConfirmIsTrueOnlyForTheAffirmativeButton()
        {
            Run(() => {
                var owner = new Form();
                owner.Show();
                var results = new List<bool>();
                owner.Confirm("retry?", r => results.Add(r), WinForms.MessageBoxButtons.RetryCancel);
                Pump();
                // A box that is open disables its owner just as ShowDialog does.
                Assert.False(owner.Enabled);
                // The first button of a RetryCancel box is Retry, the affirmative one.
                MessageBoxButtons().First().PerformClick();
                Pump();
                owner.Confirm("sure?", r => results.Add(r));
                Pump();
                MessageBoxButtons().Last().PerformClick();
                Pump();
                Assert.Equal(new[] { true, false }, results);
                // Both boxes are answered, so the owner must be usable again.
                Assert.True(owner.Enabled);
            });
        }

        /// <summary>
        /// The owner is placed by hand at (300, 200) with size 600x400, so its centre is (600,
        /// 400), and the box's centre must land there.
        /// </summary>
        [Fact]
        public void AModelessBoxIsCentredOverItsOwnerWindowAndTitlesEveryButton()
        {
            Run(() => {
                var owner = new Form { StartPosition = WinForms.FormStartPosition.Manual, Bounds = new Rectangle(300, 200, 600, 400) };
                owner.Show();
                // Casting to Control picks the overload that takes an owner window.
                new MessageBoxForm().Show((WinForms.Control)owner, "abort?", "", WinForms.MessageBoxButtons.AbortRetryIgnore, WinForms.MessageBoxIcon.None, null);
                Pump();
                var box = WinForms.Application.OpenForms.OfType<MessageBoxForm>().Single();
                // Halving an odd width or height with integer division can shift a centre by one
                // pixel, hence the range -1 to 1.
                Assert.InRange(box.Left + box.Width / 2 - (owner.Left + owner.Width / 2), -1, 1);
                Assert.InRange(box.Top + box.Height / 2 - (owner.Top + owner.Height / 2), -1, 1);
                // The buttons must appear in the order Abort, Retry, Ignore, each titled with
                // StringManager's text for the current language.
                var titles = new[] { StringID.abortButtonTitle, StringID.retryButtonTitle, StringID.ignoreButtonTitle };
                Assert.Equal(titles.Select(id => StringManager.Instance.Get(id)), MessageBoxButtons().Select(button => button.Text));
            });
        }

        /// <summary>
        /// Press calls ProcessDialogKey directly, so its return value shows whether the form
        /// consumed Escape.
        /// </summary>
        [Fact]
        public void EscapeClosesTheFormOnlyWhereAllowed()
        {
            Run(() => {
                var owner = new Form();
                owner.Show();
                var kept = new KeyForm { EscapeCloses = false };
                kept.ShowDialog(owner, null);
                // With the override returning false, Escape is not consumed and the dialog stays
                // open.
                Assert.False(kept.Press(WinForms.Keys.Escape));
                Pump();
                Assert.True(kept.Visible);
                // Escape left this dialog open, so it is closed by hand before the second case.
                kept.CloseModal(WinForms.DialogResult.OK);

                var closed = new KeyForm { EscapeCloses = true };
                WinForms.DialogResult? result = null;
                closed.ShowDialog(owner, r => result = r);
                // Now Escape is consumed and the dialog closes with Cancel.
                Assert.True(closed.Press(WinForms.Keys.Escape));
                Pump();
                Assert.Equal(WinForms.DialogResult.Cancel, result);
                Assert.True(owner.Enabled);
            });
        }

        /// <summary>
        /// Runs on the test thread without Run. Size 300x200 is centred on the point and then
        /// pushed back inside the primary working area. At the centre the result is (cx-150,
        /// cy-100). Near the bottom-right corner the right and bottom edges would overflow, so the
        /// rectangle ends at Right and Bottom. At the top-left corner it would start 150 and 100
        /// pixels outside, so it is pulled to Left and Top.
        /// </summary>
        [Fact]
        public void CalcFormRectKeepsTheFormInsideTheScreen()
        {
            var area = WinForms.Screen.PrimaryScreen.WorkingArea;
            var size = new Rectangle(0, 0, 300, 200);
            var center = new Point(area.Left + area.Width / 2, area.Top + area.Height / 2);
            Assert.Equal(new Rectangle(center.X - 150, center.Y - 100, 300, 200), Form.CalcFormRect(center, size));
            Assert.Equal(new Rectangle(area.Right - 300, area.Bottom - 200, 300, 200), Form.CalcFormRect(new Point(area.Right - 1, area.Bottom - 1), size));
            Assert.Equal(new Rectangle(area.Left, area.Top, 300, 200), Form.CalcFormRect(area.Location, size));
        }

        [Fact]
        public void ListDrawsItsItemsThroughTheSubclassAndFindsThemByPoint()
        {
            Run(() => {
                var list = ShowList("a", "b", "c");
                // Only this repaint's draws are counted; Distinct allows an item to be drawn more
                // than once.
                list.Drawn.Clear();
                list.Refresh();
                Pump();
                Assert.Equal(new[] { "a", "b", "c" }, list.Drawn.Distinct().OrderBy(s => s));

                var second = list.GetItemRect(1);
                // A point 2 pixels into the second row's rectangle, at half its height, hits "b".
                Assert.Equal("b", list.HitTest(new Point(second.X + 2, second.Y + second.Height / 2)));
                // The bottom-left of a 300-pixel-high client area lies below the three rows, so
                // nothing is hit.
                Assert.Null(list.HitTest(new Point(2, list.ClientSize.Height - 2)));

                // Tile, which a virtual ListView lacks, is still offered and drawn.
                list.View = WinForms.View.Tile;
                list.Drawn.Clear();
                list.Refresh();
                Pump();
                Assert.Equal(WinForms.View.Tile, list.View);
                Assert.Contains("a", list.Drawn);
            });
        }

        /// <summary>
        /// SetSelection takes indices, while Reload with items selects each of them again by
        /// looking up its new index through ItemIndex.
        /// </summary>
        [Fact]
        public void ListSelectionFollowsItsItemsAcrossReload()
        {
            Run(() => {
                var list = ShowList("a", "b", "c");
                list.SetSelection(new List<int> { 1 });
                Assert.Equal(new[] { "b" }, list.SelectedItems);

                // Reordered: "b" is selected again at its new index.
                list.Items.Reverse();
                list.Reload(list.SelectedItems);
                // After Reverse the list is c, b, a, so "b" keeps index 1.
                Assert.Equal(new[] { 1 }, list.SelectedIndices.Cast<int>());
                Assert.Equal(new[] { "b" }, list.SelectedItems);

                // A selected item that is gone is dropped; a plain Reload clears the selection.
                list.SelectAll();
                var selected = list.SelectedItems;
                list.Items.Remove("a");
                list.Reload(selected);
                // With "a" gone the items are c, b, and the selection keeps that order.
                Assert.Equal(new[] { "c", "b" }, list.SelectedItems);
                list.Reload();
                Assert.Empty(list.SelectedItems);
            });
        }

        /// <summary>
        /// Returns a list filling a 400x300 form. Reload runs only after the items are added and
        /// the form is shown, and Pump lets layout and painting happen before the caller measures
        /// rows.
        /// </summary>
        static TestList ShowList(params string[] items)
        {
            var form = new Form { ClientSize = new Size(400, 300) };
            var list = new TestList { Dock = WinForms.DockStyle.Fill };
            list.Items.AddRange(items);
            form.Controls.Add(list);
            form.Show();
            list.Reload();
            Pump();
            return list;
        }

        static IEnumerable<WinForms.Button> MessageBoxButtons()
        {
            // Single fails the test unless exactly one message box is open.
            var box = WinForms.Application.OpenForms.OfType<MessageBoxForm>().Single();
            return box.Controls.OfType<WinForms.Button>();
        }

        /// <summary>
        /// Exposes the protected Escape switch and key handling so a test can set and drive them.
        /// </summary>
        class KeyForm : Form
        {
            public bool EscapeCloses;

            protected override bool IsEnabledEscapeKeyClose()
            {
                return EscapeCloses;
            }

            public bool Press(WinForms.Keys key)
            {
                return ProcessDialogKey(key);
            }
        }

        /// <summary>
        /// A Details list over a list of strings that records what it is asked to draw.
        /// </summary>
        class TestList : OwnerDrawListView<string>
        {
            /// <summary>
            /// Hides the base member so the overrides below read from this list, which a test can
            /// reorder or shrink before calling Reload.
            /// </summary>
            public new List<string> Items = new List<string>();
            public List<string> Drawn = new List<string>();

            public TestList() : base(true)
            {
            }

            protected override int ItemCount()
            {
                return Items.Count;
            }

            protected override int ItemIndex(string item)
            {
                return Items.IndexOf(item);
            }

            protected override string Item(int index)
            {
                return Items[index];
            }

            /// <summary>
            /// The base drawing still runs; the item is recorded after it.
            /// </summary>
            protected override void DrawItem(DrawContext dc, string item)
            {
                base.DrawItem(dc, item);
                Drawn.Add(item);
            }
        }

        /// <summary>
        /// Runs the body on a new UI thread and closes every form afterwards.
        /// </summary>
        static void Run(Action body)
        {
            // Capturing keeps the original stack trace when the failure is rethrown on the test
            // thread.
            ExceptionDispatchInfo failure = null;
            var thread = new Thread(() => {
                try {
                    body();
                } catch (Exception e) {
                    failure = ExceptionDispatchInfo.Capture(e);
                } finally {
                    // ToArray takes a copy first, because disposing a form removes it from
                    // OpenForms during the loop.
                    foreach (var form in WinForms.Application.OpenForms.Cast<WinForms.Form>().ToArray()) {
                        form.Dispose();
                    }
                }
            });
            // Windows Forms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            failure?.Throw();
        }

        static void Pump()
        {
            // A fixed ten rounds of DoEvents with 10 ms sleeps, about 100 ms in all, not a wait on
            // a condition.
            for (var i = 0; i < 10; i++) {
                WinForms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
