/*
 * Tests the BindExtender web control in-process with xUnit. Each test uses Extend to put controls
 * and an extender under a fresh Page with a request context, and uses Entry to fill
 * BindProperties. It then calls DataBind to push source values into controls, or CreateObject to
 * pull control values back into an object or DataSet. Sources feeds one theory with several source
 * shapes that must all yield "123". xUnit builds a new class instance for each test and disposes
 * it afterwards, so Dispose clears HttpContext.Current after every test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using BindExtenderWebControl;
using Xunit;

namespace Tests
{
    public class BindExtenderTests : IDisposable
    {
        /// <summary>
        /// Source and target type whose properties span string, DateTime, bool, int, an enum,
        /// nullables and Guid, so the type conversions in CreateObject can each be checked.
        /// </summary>
        public class Person
        {
            public string UserID { get; set; }
            public string UserName { get; set; }
            public DateTime Born { get; set; }
            public bool Active { get; set; }
            public int Age { get; set; }
            public DayOfWeek Day { get; set; }
            public int? Score { get; set; }
            public bool? Verified { get; set; }
            public Guid Key { get; set; }
        }

        // The extender and its controls under one Page, inside a request context, as a page request has them.
        static BindExtender Extend(params Control[] controls)
        {
            Page page = new Page();
            // The context is replaced on every call, so each test gets its own request and does
            // not reuse one left by an earlier test.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            foreach (Control control in controls)
                page.Controls.Add(control);
            BindExtender extender = new BindExtender();
            page.Controls.Add(extender);
            return extender;
        }

        // A context left behind would make every later configuration read, such as WebClient's, look for a web application.
        public void Dispose()
        {
            HttpContext.Current = null;
        }

        /// <summary>
        /// One binding entry: the control found by ID, the control property to set or read, and the
        /// member of the source or target.
        /// </summary>
        static BindProperty Entry(string controlId, string bindToProperty, string sourceMember)
        {
            return new BindProperty { ControlId = controlId, BindToProperty = bindToProperty, SourceMember = sourceMember };
        }

        /// <summary>
        /// Builds a one-column table with one UserID row per id. Table("123", "456") has two rows,
        /// and "123" is the first.
        /// </summary>
        static DataTable Table(params string[] ids)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("UserID", typeof(string));
            foreach (string id in ids)
                dt.Rows.Add(id);
            return dt;
        }

        /// <summary>
        /// The table, data set, row and view all wrap tables whose first UserID is "123", and the
        /// Person carries it directly. The two-row table therefore shows that a bare DataTable
        /// binds its first row.
        /// </summary>
        public static IEnumerable<object[]> Sources()
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(Table("123"));
            yield return new object[] { Table("123", "456") };
            yield return new object[] { ds };
            yield return new object[] { Table("123").Rows[0] };
            yield return new object[] { Table("123").DefaultView };
            yield return new object[] { new Person { UserID = "123" } };
        }

        [Theory]
        [MemberData(nameof(Sources))]
        public void DataBindFillsControlsFromTheSource(object source)
        {
            TextBox txtID = new TextBox { ID = "txtID" };
            BindExtender extender = Extend(txtID);
            extender.BindProperties.Add(Entry("txtID", "Text", "UserID"));
            extender.DataSource = source;

            extender.DataBind();

            Assert.Equal("123", txtID.Text);
        }

        [Fact]
        public void DataBindFormatsConvertsAndClears()
        {
            TextBox txtBorn = new TextBox { ID = "txtBorn" };
            CheckBox chkActive = new CheckBox { ID = "chkActive" };
            TextBox txtName = new TextBox { ID = "txtName", Text = "old" };
            BindExtender extender = Extend(txtBorn, chkActive, txtName);
            BindProperty born = Entry("txtBorn", "Text", "Born");
            // The format string is applied to the source value, so 2024-01-31 10:00 renders as
            // "2024-01-31" with the time dropped.
            born.DisplayFormat = "{0:yyyy-MM-dd}";
            extender.BindProperties.Add(born);
            extender.BindProperties.Add(Entry("chkActive", "Checked", "Active"));
            extender.BindProperties.Add(Entry("txtName", "Text", "UserName"));
            // UserName is null to show that a null member clears the control's "old" text to ""
            // rather than leaving it in place.
            extender.DataSource = new Person { Born = new DateTime(2024, 1, 31, 10, 0, 0), Active = true, UserName = null };

            extender.DataBind();

            Assert.Equal("2024-01-31", txtBorn.Text);
            Assert.True(chkActive.Checked);
            Assert.Equal("", txtName.Text);
        }

        [Fact]
        public void DataBindLeavesControlsOrReportsAMissingControl()
        {
            TextBox txtID = new TextBox { ID = "txtID", Text = "old" };
            BindExtender extender = Extend(txtID);
            extender.BindProperties.Add(Entry("txtID", "Text", "UserID"));

            // No DataSource has been set yet, so DataBind must leave the text untouched.
            extender.DataBind();
            Assert.Equal("old", txtID.Text);

            // A DataSet whose single table has two rows also leaves the control unchanged, unlike
            // the bare two-row DataTable in Sources, which binds its first row.
            DataSet twoRows = new DataSet();
            twoRows.Tables.Add(Table("123", "456"));
            extender.DataSource = twoRows;
            extender.DataBind();
            Assert.Equal("old", txtID.Text);

            // An entry whose ControlId matches no control makes DataBind throw
            // ApplicationException with the ID in brackets.
            extender.BindProperties.Add(Entry("txtMissing", "Text", "UserID"));
            ApplicationException ex = Assert.Throws<ApplicationException>(() => extender.DataBind());
            Assert.Contains("[txtMissing]", ex.Message);
        }

        [Fact]
        public void CreateObjectReadsTwoWayEntriesIntoTheGivenObject()
        {
            // Each control holds text that must be parsed into its target member's type. "42"
            // becomes an int, "Friday" becomes the enum, the checkbox becomes bool, empty text
            // becomes null, and the remaining texts become a Guid and a date.
            BindExtender extender = Extend(
                new TextBox { ID = "txtAge", Text = "42" }, new TextBox { ID = "txtDay", Text = "Friday" },
                new CheckBox { ID = "chkActive", Checked = true }, new TextBox { ID = "txtScore", Text = "" },
                new TextBox { ID = "txtKey", Text = "6f9619ff-8b86-d011-b42d-00cf4fc964ff" },
                new TextBox { ID = "txtBorn", Text = "2024-01-31" }, new TextBox { ID = "txtName", Text = "ignored" });
            extender.BindProperties.Add(Entry("txtAge", "Text", "Age"));
            extender.BindProperties.Add(Entry("txtDay", "Text", "Day"));
            extender.BindProperties.Add(Entry("chkActive", "Checked", "Active"));
            // The same checkbox is bound a second time to a nullable bool, so both a bool and a
            // bool? target are filled from one control.
            extender.BindProperties.Add(Entry("chkActive", "Checked", "Verified"));
            extender.BindProperties.Add(Entry("txtScore", "Text", "Score"));
            extender.BindProperties.Add(Entry("txtKey", "Text", "Key"));
            extender.BindProperties.Add(Entry("txtBorn", "Text", "Born"));
            BindProperty oneWay = Entry("txtName", "Text", "UserName");
            // A one-way entry is skipped by CreateObject, so UserName keeps "kept" even though the
            // control says "ignored".
            oneWay.IsDuplexBind = false;
            extender.BindProperties.Add(oneWay);
            // Score starts at 7, so the later null assertion proves that empty text clears the
            // value rather than being ignored.
            Person person = new Person { Score = 7, UserName = "kept" };

            object result = extender.CreateObject(person);

            // CreateObject fills and returns the very instance passed in.
            Assert.Same(person, result);
            Assert.Equal(42, person.Age);
            Assert.Equal(DayOfWeek.Friday, person.Day);
            Assert.True(person.Active);
            Assert.True(person.Verified);
            Assert.Null(person.Score);
            Assert.Equal(new Guid("6f9619ff-8b86-d011-b42d-00cf4fc964ff"), person.Key);
            Assert.Equal(new DateTime(2024, 1, 31), person.Born);
            Assert.Equal("kept", person.UserName);
        }

        [Fact]
        public void CreateObjectWritesExistingDataSetColumnsAndReportsABadDate()
        {
            BindExtender extender = Extend(new TextBox { ID = "txtID", Text = "456" }, new TextBox { ID = "txtBorn", Text = "not a date" });
            extender.BindProperties.Add(Entry("txtID", "Text", "UserID"));
            // This entry names a column the table lacks; the test asserts that no column is added
            // and that no error is raised.
            extender.BindProperties.Add(Entry("txtID", "Text", "NoSuchColumn"));
            DataSet ds = new DataSet();
            ds.Tables.Add(Table("123"));

            // The control value is written into the first row of the first table, replacing "123"
            // with "456".
            extender.CreateObject(ds);

            Assert.Equal("456", ds.Tables[0].Rows[0]["UserID"]);
            Assert.Single(ds.Tables[0].Columns);

            // Cleared so that only the bad-date entry runs against a fresh Person.
            extender.BindProperties.Clear();
            extender.BindProperties.Add(Entry("txtBorn", "Text", "Born"));
            // The thrown type must be exactly Exception, not a subclass, and the message quotes
            // the unparsable text.
            Exception ex = Assert.Throws<Exception>(() => extender.CreateObject(new Person()));
            Assert.Equal("Can not convert not a date to datetime format!", ex.Message);
        }

        [Fact]
        public void GetBindPropertyFindsOrAddsEntriesAndCanExtendRefusesExtenders()
        {
            TextBox txtID = new TextBox { ID = "txtID" };
            TextBox txtName = new TextBox { ID = "txtName" };
            BindExtender extender = Extend(txtID, txtName);
            BindProperty entry = Entry("txtID", "Text", "UserID");
            extender.BindProperties.Add(entry);

            // Lookup by control returns the existing entry whose ControlId matches the control's
            // ID.
            Assert.Same(entry, extender.GetBindProperty(txtID));
            // For a control that has no entry, a new one is added with ControlId and
            // ControlInstance set, which raises the count from 1 to 2.
            BindProperty added = extender.GetBindProperty(txtName);
            Assert.Equal("txtName", added.ControlId);
            Assert.Same(txtName, added.ControlInstance);
            Assert.Equal(2, extender.BindProperties.Count);
            Assert.Same(entry, extender.GetBindProperty("txtID"));
            // Lookup by ID string returns null for an unknown ID instead of adding an entry.
            Assert.Null(extender.GetBindProperty("txtMissing"));

            Assert.True(extender.CanExtend(txtID));
            // CanExtend refuses another BindExtender and refuses a non-control argument such as a
            // plain string.
            Assert.False(extender.CanExtend(new BindExtender()));
            Assert.False(extender.CanExtend("txtID"));
        }

        [Fact]
        public void AssemblyUtilityCreatesTypesAndReportsMissingOnes()
        {
            // CreateType takes an assembly-qualified type name plus constructor arguments; here it
            // builds a StringBuilder from "abc".
            object built = AssemblyUtility.CreateType("System.Text.StringBuilder, mscorlib", new object[] { "abc" });
            Assert.Equal("abc", built.ToString());

            // An unknown type name throws a plain Exception whose message contains that name.
            Exception unknown = Assert.Throws<Exception>(() => AssemblyUtility.CreateType("No.Such.Type", new object[] { "abc" }));
            Assert.Contains("No.Such.Type", unknown.Message);

            // Reading or writing a property the object lacks throws Exception with the member name
            // in brackets.
            Exception get = Assert.Throws<Exception>(() => AssemblyUtility.GetProperty(new Person(), "Missing"));
            Assert.Contains("[Missing]", get.Message);
            Exception set = Assert.Throws<Exception>(() => AssemblyUtility.SetProperty(new Person(), "Missing", "x"));
            Assert.Contains("[Missing]", set.Message);
        }
    }
}
