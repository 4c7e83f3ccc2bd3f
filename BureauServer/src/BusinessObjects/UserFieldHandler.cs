/*
 * Holds a UserFields list together with the FieldSet given at construction; the list stays null
 * until it is assigned.
 */
using System;
using System.Collections.Generic;
using Util.DataTypeExtension;

namespace BureauServer.BusinessObjects
{
    public class UserFieldHandler : BusinessObject
    {
        public UserFieldHandler(UserFieldDefinition.FieldSetEnum fieldSet) {
            FieldSet = fieldSet;
        }

        public bool Init(Guid CustomerId) {
            return true;
        }

        public UserFieldDefinition.FieldSetEnum FieldSet { get; set; }

        public List<UserField> UserFields { get; set; }
    }
}
