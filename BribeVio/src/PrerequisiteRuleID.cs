/*
 * Numbers the prerequisite rules from 1, so the enum's default value 0 names no rule.
 */
namespace BribeVio
{
    internal enum PrerequisiteRuleID :int  
    { 
	    EWSPermissionRule = 1,
        DiscoveryPermissionRule = 2,
        OrganizationPermissionRule = 3,
        ImpersonationPermissionRule = 4,
        ExchangeVersionRule = 5
    }  
}
