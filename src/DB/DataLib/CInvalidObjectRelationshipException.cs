/*
 * Exception whose message says a relationship lacks a parent type and names the child type; t1
 * must not be null.
 */
using System;

namespace Alnovo.DB.DataLib {
    public class CInvalidObjectRelationshipException: Exception {
        public CInvalidObjectRelationshipException(Type t1) : base("Invalid object relationship where it cannot have a relationship that does not have parent type. Child type: " + t1.Name) {
        }
    }
}
