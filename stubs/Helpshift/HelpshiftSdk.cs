// Stand-in for the Helpshift support SDK for Unity (Helpshift): HelpshiftSdk and HelpshiftUser.
// Support is not available: install and login are recorded, conversations and FAQs never open.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftUser
    {
        public string Identifier { get; private set; }
        public string Email { get; private set; }
        public string Name { get; private set; }

        public class Builder
        {
            readonly HelpshiftUser user = new HelpshiftUser();

            public Builder(string identifier, string email)
            {
                user.Identifier = identifier;
                user.Email = email;
            }

            public Builder setName(string name)
            {
                user.Name = name;
                return this;
            }

            public HelpshiftUser build()
            {
                return user;
            }
        }
    }

    public class HelpshiftSdk
    {
        static readonly HelpshiftSdk s_Instance = new HelpshiftSdk();

        public bool Installed { get; private set; }
        public HelpshiftUser User { get; private set; }
        public readonly List<Dictionary<string, object>> UnsentConversationMeta = new List<Dictionary<string, object>>();

        public static HelpshiftSdk getInstance()
        {
            return s_Instance;
        }

        public void install()
        {
            Installed = true;
        }

        public void login(HelpshiftUser user)
        {
            User = user;
        }

        public void showConversationWithMeta(Dictionary<string, object> meta)
        {
            // Here the meta is only added to UnsentConversationMeta and no screen opens, while the
            // Helpshift SDK opens a conversation carrying this meta.
            UnsentConversationMeta.Add(meta);
        }

        public void showFAQs()
        {
        }
    }
}
