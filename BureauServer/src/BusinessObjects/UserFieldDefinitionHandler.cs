/*
 * Holds the definitions for one field set as a list plus a dictionary keyed by Name; the
 * dictionary is rebuilt only when UserFieldDefinitions is assigned. Definitions can be looked up
 * by id with a linear search or by name through the dictionary. Clone copies each definition one
 * by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Util.Object;

namespace BureauServer.BusinessObjects
{
    public class UserFieldDefinitionHandler : BusinessObject, ICloneable
    {
        public UserFieldDefinitionHandler(UserFieldDefinition.FieldSetEnum fieldSet)
        {
            this.FieldSet = fieldSet;
        }

        public UserFieldDefinition.FieldSetEnum FieldSet { get; set; }

        public UserFieldDefinition GetDefinition(Guid userFieldDefinitionId) {
            // Returns null when the list is null or when no id matches.
            return this.userFieldDefinitions?.Find(d => d.UserFieldDefinitionId == userFieldDefinitionId);
        }

        public UserFieldDefinition GetDefinition(string fieldName) {
            if ((userFieldDefinitionsDictionary == null) || (!userFieldDefinitionsDictionary.TryGetValue(fieldName, out var userFieldDefinition))) {
                return null;
            }

            return userFieldDefinition;
        }

        private List<UserFieldDefinition> userFieldDefinitions;
        private Dictionary<string, UserFieldDefinition> userFieldDefinitionsDictionary;

        public List<UserFieldDefinition> UserFieldDefinitions {
            get { return this.userFieldDefinitions; }
            set {
                this.userFieldDefinitions = value;
                if (userFieldDefinitions != null) {
                    // Each Name must be unique, because ToDictionary throws ArgumentException on a
                    // duplicate. Items added to the list later are not in the dictionary until the
                    // list is assigned again.
                    userFieldDefinitionsDictionary = userFieldDefinitions.ToDictionary(k => k.Name);
                } else {
                    userFieldDefinitionsDictionary = null;
                }
            }
        }

        #region ICloneable Members

        public object Clone() {
            object userFieldDefinitionHandler = new UserFieldDefinitionHandler(this.FieldSet);

            ObjectHelper.AssignViaReflection(userFieldDefinitionHandler, this);

            // The copied list is assigned through the property below, so the copy's dictionary is
            // rebuilt from its own definitions. A null source list makes the foreach throw
            // NullReferenceException.
            List<UserFieldDefinition> userFieldDefinitions = new List<UserFieldDefinition>();
            foreach (var item in this.UserFieldDefinitions) {
                UserFieldDefinition userFieldDefinition = new UserFieldDefinition();
                ObjectHelper.AssignViaReflection(userFieldDefinition, item);
                userFieldDefinitions.Add(userFieldDefinition);
            }

            (userFieldDefinitionHandler as UserFieldDefinitionHandler).UserFieldDefinitions = userFieldDefinitions;

            return userFieldDefinitionHandler;
        }

        #endregion
    }
}
