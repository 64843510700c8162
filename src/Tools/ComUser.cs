/*
 * Abstract base for a user whose id, login name and real name sit in protected fields filled by
 * subclasses. The virtual UserKennung, UserShopInfo and UserMandant properties return empty
 * strings here, and subclasses override them. GetUserLogString combines these values into a
 * bracketed prefix for log lines.
 */
namespace TelteTo.Tools
{
    public abstract class ComUser
    {
        protected object UserId;

        protected string UserName;
        protected string RealName;


        public virtual string UserKennung { get { return string.Empty; } }
        public virtual string UserShopInfo { get { return string.Empty; } }
        public virtual string UserMandant { get { return string.Empty; } }




        protected ComUser() { }

        public virtual object GetUserId()
        {
            return UserId;
        }

        public string GetName()
        {
            return UserName;
        }
        public string GetRealName()
        {
            return RealName;
        }


        public string GetUserLogString()
        {
            string userId = "[";
            
            if (!string.IsNullOrEmpty(UserMandant))
                userId += UserMandant + "/";

            // GetUserId is virtual, so an override decides what appears here. A null id still
            // leaves its slash: Mandant "M1", id 7 and Kennung "k" give "[M1/7/k] ", while a null
            // id gives "[M1//k] ".
            userId += GetUserId()?.ToString() + "/";  // Bei Benutzern von RemoteAnfragen ist die userId  eventuell null

            userId += UserKennung;

            if (!string.IsNullOrEmpty(UserShopInfo))
                userId += "/" + UserShopInfo;

            userId += "] ";
            return userId;
        }


    }
}
