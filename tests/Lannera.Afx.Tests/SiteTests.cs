/*
 * Drives the running example site over HTTP, using one cookie container per signed-in user. It
 * also tests site pieces in-process: JsonResultEx, DecimalModelBinder, the route table and
 * CacheContext. Posts are read through their Location header and GETs through the final path after
 * redirects. Tests that change seeded data restore it in finally blocks.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Example;
using Lannera.Afx.Mvc;
using Xunit;

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// Requests to the example site as scripts/site.sh runs it (fastcgi-mono-server4 behind nginx).
    /// </summary>
    public class SiteTests
    {
        private const string Site = "http://127.0.0.1:8088/";

        /// <summary>
        /// Runs once before this class's tests, so the route and binder tests can use System.Web
        /// outside a hosted site.
        /// </summary>
        static SiteTests()
        {
            SecurityDatabase.UseApplicationPath();
        }

        /// <summary>
        /// Holds one response: the final path after redirects, the Location header (null when there
        /// is no redirect), the content type and the body.
        /// </summary>
        private class Page
        {
            public string Path;
            public string Location;
            public string ContentType;
            public string Body;
        }

        /// <summary>
        /// A null form sends a GET that follows redirects. Any form, even "", sends a POST that
        /// does not follow them, so the caller sees the redirect's Location.
        /// </summary>
        private static Page Send(CookieContainer cookies, string path, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Site + path);
            request.CookieContainer = cookies;
            if (form != null)
            {
                request.AllowAutoRedirect = false;
                var bytes = Encoding.UTF8.GetBytes(form);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            HttpWebResponse response;
            // An error status arrives as a WebException carrying a response, which is read like
            // any page; one with no response, such as a refused connection, still throws.
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }

            // Disposing the response frees the connection for the next request.
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return new Page { Path = response.ResponseUri.PathAndQuery, Location = response.Headers["Location"], ContentType = response.ContentType, Body = reader.ReadToEnd() };
        }

        /// <summary>
        /// The container keeps the forms cookie from the sign-in response, so later Send calls with
        /// it are signed in; page is the sign-in response itself.
        /// </summary>
        private static CookieContainer SignIn(string userName, string password, out Page page)
        {
            var cookies = new CookieContainer();
            page = Send(cookies, "Account/SignIn", "userName=" + HttpUtility.UrlEncode(userName) + "&password=" + HttpUtility.UrlEncode(password));
            return cookies;
        }

        private static CookieContainer SignInAda()
        {
            Page page;
            return SignIn("ada@example.local", "Passw0rd!", out page);
        }

        [Fact]
        public void SignedInAdministratorSeesTheFirstPageOfTheAdminList()
        {
            Page page;
            var cookies = SignIn("ada@example.local", "Passw0rd!", out page);
            // A successful sign-in answers with a redirect to the product list.
            Assert.Equal("/Products/Index", page.Location);

            page = Send(cookies, "Products/Index");
            Assert.Contains("Signed in as Ada Lovelace.", page.Body);
            Assert.Contains("<h1>Products</h1>", page.Body);
            Assert.Contains("Page 0, 25 rows in all.", page.Body);
            Assert.Contains("<td>Jug</td>", page.Body);
            Assert.DoesNotContain("<td>Kettle</td>", page.Body);
        }

        [Fact]
        public void WrongPasswordShowsTheSignInFormAgain()
        {
            Page page;
            SignIn("ada@example.local", "wrong", out page);

            // No redirect here: the form comes back carrying its error message.
            Assert.Null(page.Location);
            Assert.Contains("The user name or password is wrong.", page.Body);
        }

        [Fact]
        public void EditorIsRefusedTheAdministratorsList()
        {
            Page page;
            var cookies = SignIn("bob@example.local", "Secret#42", out page);

            Assert.Equal("/Products/Index", page.Location);
            // The editor signs in, but the GET of the list is redirected back to sign-in with a
            // ReturnUrl.
            Assert.StartsWith("/Account/SignIn?ReturnUrl=", Send(cookies, "Products/Index").Path);
        }

        [Fact]
        public void PostedPageNumberShowsThatPage()
        {
            var page = Send(SignInAda(), "Products/Index", "pageNumber=1&rowlimit=10");

            // Page numbers start at 0, so page 1 of 10 rows is the second page, which holds Kettle
            // but not Jug.
            Assert.Contains("Page 1, 25 rows in all.", page.Body);
            Assert.Contains("<td>Kettle</td>", page.Body);
            Assert.DoesNotContain("<td>Jug</td>", page.Body);
        }

        [Fact]
        public void GetListAnswersThePostedPageAsJson()
        {
            var page = Send(SignInAda(), "Products/GetList", "pageNumber=2&rowlimit=10");

            Assert.Equal("application/json", page.ContentType);
            // Page 2 of 10 rows starts at ProductID 21, and of 25 rows 5 remain; splitting on the
            // property name gives n+1 pieces for n rows.
            Assert.StartsWith("{\"success\":true,\"totalCount\":25,\"data\":[{\"ProductID\":21,", page.Body);
            Assert.Equal(5, page.Body.Split(new[] { "ProductID" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void GetAnswersTheRowAsJson()
        {
            // The empty form still makes Send post, which the JSON actions need.
            Assert.Equal("{\"ProductID\":3,\"Name\":\"Candle\",\"Price\":2.75}", Send(SignInAda(), "Products/Get/3", "").Body);
        }

        [Fact]
        public void JsonResultRefusesGet()
        {
            // A bare context whose request is a GET, for which ExecuteResult must throw rather
            // than write JSON.
            var context = new ControllerContext { HttpContext = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null))) };

            Assert.Throws<InvalidOperationException>(() => new JsonResultEx { Data = 1 }.ExecuteResult(context));
        }

        [Fact]
        public void SavedPriceDropsGroupSeparatorsAndTextIsNotSaved()
        {
            var cookies = SignInAda();
            try
            {
                // "1,234.50" saves as 1234.50. The later "abc" is refused with a redirect to / and
                // leaves that price in place, as the Get shows.
                Send(cookies, "Products/Save", "ProductID=25&Name=Yoke&Price=" + HttpUtility.UrlEncode("1,234.50"));
                Assert.Equal("/", Send(cookies, "Products/Save", "ProductID=25&Name=Yoke&Price=abc").Location);

                Assert.Contains("\"Price\":1234.50", Send(cookies, "Products/Get/25", "").Body);
            }
            finally
            {
                // Restores product 25's seeded name and price for other tests.
                Send(cookies, "Products/Save", "ProductID=25&Name=Yoke&Price=41.20");
            }
        }

        /// <summary>
        /// Builds a binding context for a model named Price of the given type, whose form holds the
        /// value unless it is null, read with the invariant culture.
        /// </summary>
        private static ModelBindingContext DecimalBinding(Type type, string value)
        {
            var form = new NameValueCollection();
            if (value != null)
                form.Add("Price", value);
            return new ModelBindingContext { ModelName = "Price", ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, type), ValueProvider = new NameValueCollectionValueProvider(form, CultureInfo.InvariantCulture) };
        }

        private static object BindDecimal(Type type, string value)
        {
            return new DecimalModelBinder().BindModel(new ControllerContext(), DecimalBinding(type, value));
        }

        [Fact]
        public void DecimalBinderReadsNaNAndNoValueAsZeroOrNull()
        {
            // NaN and a missing value give 0 for decimal, while a missing or empty value gives
            // null for decimal?.
            Assert.Equal(0M, BindDecimal(typeof(decimal), "NaN"));
            Assert.Equal(0M, BindDecimal(typeof(decimal), null));
            Assert.Null(BindDecimal(typeof(decimal?), null));
            Assert.Null(BindDecimal(typeof(decimal?), ""));
        }

        [Fact]
        public void DecimalBinderReadsTheCulturesSeparatorsAndReportsText()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the dot groups thousands and the comma marks decimals, so "1.234,5" is
            // 1234.5; the thread's culture is put back afterwards so it cannot affect later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1234.5M, BindDecimal(typeof(decimal), "1.234,5"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            var binding = DecimalBinding(typeof(decimal), "abc");
            // Text gives null and marks Price invalid in the model state instead of throwing.
            Assert.Null(new DecimalModelBinder().BindModel(new ControllerContext(), binding));
            Assert.False(binding.ModelState.IsValidField("Price"));
        }

        [Fact]
        public void SignOutSendsTheUserBackToSignIn()
        {
            var cookies = SignInAda();

            // Signing out redirects to sign-in, and the same cookies no longer open the list.
            Assert.Equal("/Account/SignIn", Send(cookies, "Account/SignOut").Path);
            Assert.StartsWith("/Account/SignIn?ReturnUrl=", Send(cookies, "Products/Index").Path);
        }

        [Fact]
        public void ResetShowsTheQuestionAndRefusesAWrongAnswer()
        {
            // Posting only a user name shows that user's question beside an answer box, while
            // adding a wrong answer shows an error.
            Assert.Contains("Home town? <input name=\"answer\" />", Send(new CookieContainer(), "Account/Reset", "userName=bob%40example.local").Body);
            Assert.Contains("The answer is wrong.", Send(new CookieContainer(), "Account/Reset", "userName=bob%40example.local&question=Home+town%3F&answer=Paris").Body);
        }

        [Fact]
        public void ResetWithTheRightAnswerReplacesThePassword()
        {
            // The right answer replaces the password, so the old one fails; finally restores user
            // 2's seeded salt and hash for other tests.
            try
            {
                Assert.Contains("Your password has been reset.", Send(new CookieContainer(), "Account/Reset", "userName=bob%40example.local&question=Home+town%3F&answer=Oslo").Body);
                Page page;
                SignIn("bob@example.local", "Secret#42", out page);
                Assert.Contains("The user name or password is wrong.", page.Body);
            }
            finally
            {
                SecurityDatabase.Execute("UPDATE Security.Users u SET u.PasswordSalt = 'c2FsdC1ib2I=', u.PasswordHash = 'NIHBSteuhonDzeEfQdE2syTrt2o=' WHERE u.UserID = 2");
            }
        }

        [Fact]
        public void RoutesIgnoreTheSitesExternalRoutes()
        {
            var routes = new RouteCollection();
            new Global().RegisterRoutes(routes);

            // Ignored routes are those handled by StopRoutingHandler, listed by URL pattern in
            // registration order.
            var ignored = routes.OfType<Route>().Where(r => r.RouteHandler is StopRoutingHandler).Select(r => r.Url);
            Assert.Equal(new[] { "{*favicon}", "{resource}.axd/{*pathInfo}", "robots.txt" }, ignored);
        }

        [Fact]
        public void CacheContextKeepsEntriesOnlyInARequest()
        {
            var cache = new CacheContext();
            // With no current HttpContext, Set keeps nothing, so Get afterwards returns null.
            HttpContext.Current = null;
            cache.Set("a", 1, 10);
            Assert.Null(cache.Get("a"));

            // Once a request context exists, entries are kept; Remove drops one key and Clear
            // drops the rest.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
            cache.Set("a", 1, 10);
            cache.Set("b", 2, 10);
            Assert.Equal(1, cache.Get("a"));
            cache.Remove("a");
            Assert.Null(cache.Get("a"));
            cache.Clear();
            Assert.Null(cache.Get("b"));
            // Clearing the context keeps this test's HttpContext.Current out of later tests.
            HttpContext.Current = null;
        }
    }
}
