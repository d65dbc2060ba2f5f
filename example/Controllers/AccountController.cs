/*
 * Serves the sign-in, sign-out and password-reset pages. Every check goes to the static
 * DomainAuthenticationProvider, and each result is shown through ViewBag on the same view. Reset
 * takes two posts: one without a question fetches the user's reset question, and one that carries
 * the question back tries the answer.
 */
using System.Web.Mvc;
using Lannera.Afx.Security;

namespace Lannera.Afx.Example.Controllers
{
    public class AccountController : Controller
    {
        public ActionResult SignIn()
        {
            return View();
        }

        [HttpPost]
        public ActionResult SignIn(string userName, string password)
        {
            // Empty fields are rejected before the provider is called. Every failure shows the
            // same message, so the page does not say which field was wrong.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)
                || !DomainAuthenticationProvider.ValidateUser(userName, password, false))
            {
                ViewBag.Message = "The user name or password is wrong.";
                return View();
            }

            return Redirect("/" + DomainAuthenticationProvider.DefaultUrl);
        }

        public ActionResult SignOut()
        {
            DomainAuthenticationProvider.Signout();
            return RedirectToAction("SignIn");
        }

        public ActionResult Reset()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Reset(string userName, string question, string answer)
        {
            if (question == null)
            {
                ViewBag.Question = DomainAuthenticationProvider.GetResetQuestion(userName);
                if (ViewBag.Question == null)
                    ViewBag.Message = "No such user.";
            }
            else if (DomainAuthenticationProvider.ResetPassword(userName, question, answer))
            {
                ViewBag.Message = "Your password has been reset.";
            }
            else
            {
                // The question is put back so that the form keeps showing it for another try.
                ViewBag.Question = question;
                ViewBag.Message = "The answer is wrong.";
            }

            return View();
        }
    }
}
