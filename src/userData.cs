/*
 * Serializable records that JsonUtility fills from server replies, with field names matching the
 * JSON keys. Explicit conversions also build a UserInfo from other user-shaped records. Defaults
 * of -1 and "anonymous" stand for values not yet received.
 */
using Assets.Brareto.Scripts.DataTypes;
using System;

[Serializable]
public class UserInfoFromJson {
    /// <summary>
    /// Replies wrap the record in a result field, which this class mirrors.
    /// </summary>
    public UserInfo result;
}

[Serializable]
public class UserInfo {
    public int id = -1;
    public int uid = -1;
    public string name = "anonymous";
    public string first_name;
    public string last_name;
    public string email;
    public string profile_img;
    public string password;
    public string locale;
    public string currency;
    public int balance = -1;
    public int game_rate = -1;
    public float win_rate = -1;
    public int socket_id;
    public int created_at;
    public int updated_at;
    public int account_type = -1;
    public int league_id = -1;
    public bool is_online;
    /// <summary>
    /// Starts as an empty array rather than null, so a fresh or converted instance reports Length 0
    /// to membership checks.
    /// </summary>
    public TournamentUser[] TournamentUsers = new TournamentUser[0];
    public League League;
    public bool just_created;
    public bool has_bonus;

    /// <summary>
    /// Both id and uid take the source id. TournamentUsers, League, just_created and has_bonus are
    /// not copied, so League stays null and TournamentUsers stays empty.
    /// </summary>
    public static explicit operator UserInfo(WinRateData i) {
        return new UserInfo {
            id = i.id,
            uid = i.id,
            name = i.name,
            first_name = i.first_name,
            last_name = i.last_name,
            email = i.email,
            profile_img = i.profile_img,
            password = i.password,
            locale = i.locale,
            currency = i.currency,
            balance = i.balance,
            game_rate = i.game_rate,
            win_rate = i.win_rate,
            socket_id = i.socket_id,
            created_at = i.created_at,
            updated_at = i.updated_at,
            account_type = i.account_type,
            league_id = i.league_id,
            is_online = i.is_online
        };
    }
    /// <summary>
    /// Same mapping as above, except win_rate is set to -1, the not-loaded marker.
    /// </summary>
    public static explicit operator UserInfo(Participaint i) {
        return new UserInfo {
            id = i.id,
            uid = i.id,
            name = i.name,
            first_name = i.first_name,
            last_name = i.last_name,
            email = i.email,
            profile_img = i.profile_img,
            password = i.password,
            locale = i.locale,
            currency = i.currency,
            balance = i.balance,
            game_rate = i.game_rate,
            win_rate = -1,
            socket_id = i.socket_id,
            created_at = i.created_at,
            updated_at = i.updated_at,
            account_type = i.account_type,
            league_id = i.league_id,
            is_online = i.is_online
        };
    }
}

[Serializable]
public class TournamentUser {
    public int created_at;
    public int id;
    public int user_id;
    /// <summary>
    /// TournamentPage treats a value above -1 in the first entry as membership.
    /// </summary>
    public int tournament_id;
    public int current_score;
    public TournamentType TournamentType;
}

[Serializable]
public class TournamentType {
    public int id;
    public string tournament_type;
}

[Serializable]
public class League {
    public int id;
    public string league_name = "anonymous";
    public int comission_out = -1;
    public ulong is_active_to_date;
    public int status;
    public BidVariant[] LeagueBidVariants;
}

[Serializable]
public class BidVariant {
    public int league_id = -1;
    public int tournament_id = -1;
    public int bid_amount = -1;
}
