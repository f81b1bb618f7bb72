/// <summary>The account_type a sign-up passes.</summary>
public enum SignUp_ReferalTypes
{
    EMAIL = 0,
    GUEST = 1
}
