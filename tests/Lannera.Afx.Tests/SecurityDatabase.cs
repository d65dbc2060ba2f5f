using System;
using System.Configuration;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Data;
using Lannera.Afx.ComponentModel;
using Xunit;

// Tests share one seeded database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// The tests' way to the SQL Server stand-in named in App.config.
    /// </summary>
    internal static class SecurityDatabase
    {
        public static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["Security"].ConnectionString; }
        }

        /// <summary>
        /// Gives the test a request of its own, after ASP.NET's configuration has been read as a
        /// hosted site reads it: before any request, with the application at "/".
        /// </summary>
        public static void NewRequest()
        {
            if (HttpRuntime.AppDomainAppVirtualPath == null)
            {
                HttpContext.Current = null;
                UseApplicationPath();
                Membership.Provider.GetType();
                FormsAuthentication.Initialize();
            }

            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()))
            {
                User = new GenericPrincipal(new GenericIdentity(""), null)
            };
        }

        /// <summary>
        /// Outside a hosted site, System.Web's configuration (and EF behind it) needs an
        /// application path: the tests' folder, at "/".
        /// </summary>
        public static void UseApplicationPath()
        {
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public static int Execute(string sql)
        {
            return SqlUtilities.ExecuteNonQuery(ConnectionString, sql, CommandType.Text);
        }
    }
}
