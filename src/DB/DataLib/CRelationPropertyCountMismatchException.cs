/*
 * Raised when a relationship's parent and child property counts differ; the message names the
 * relationship.
 */
using System;

namespace Alnovo.DB.DataLib {
    public class CRelationPropertyCountMismatchException : Exception {
        public CRelationPropertyCountMismatchException(string sRelationship_name)
            : base("The number of parent properties must be same as the number of child properties: " +
                    sRelationship_name) { }
    }
}
