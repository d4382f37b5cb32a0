/*
 * Plain holder for an account's email and type strings, which are read and written through getter
 * and setter methods.
 */
namespace EvneFen.Unity.Plugin {
    public class Account {
        private string email;
        private string type;

        public string getEmail() {
            return email;
        }

        public void setEmail(string name) {
            email = name;
        }

        public void setType(string type) {
            this.type = type;
        }

        public string getType() {
            return type;
        }
    }
}
