/*
 * Plain data classes with public fields that a field-based serializer fills from incoming payloads
 * and that the game then reads. The only behaviour is the pair of answer lookups on Question. Most
 * response types share one envelope: a result field carrying the payload (an object, an array, an
 * int or a bool) beside error_code and error_msg. Push-style types such as RoomUpdateFlowJSON or
 * ChatMessageJSON instead wrap their payload in a single data field with no error fields. Nested
 * classes mirror nested objects, so RoomInfoJSON leads through RoomInfoResult to Settings and
 * RoomInfo, and a Flow links Question, Answer, Round and UserInfo. Several fields start at -1 so
 * that a value the payload never set stays distinguishable from a real zero id or index, provided
 * deserialization leaves absent fields untouched.
 */
using System;
using System.Collections.Generic;

namespace Assets.Brareto.Scripts
{
    namespace DataTypes
    {
        /// <summary>
        /// Describes one fight room: both participants by id and as nested Player objects, a status
        /// per side, the fight kind with its league or tournament, round progress, stakes and the
        /// outcome. win_type is an int here but a string in RoomRoundFinishedData, so the two can't
        /// be compared without converting one of them.
        /// </summary>
        [Serializable]
        public class RoomInfo
        {
            /// <summary>
            /// Stored as an int, while Message keeps created_at as a string, so timestamps from
            /// different classes need separate handling.
            /// </summary>
            public int created_at;
            public int id;      //lobby id
            public int primary_user_id;
            public int slave_user_id;
            public int bot_difficulty_id;
            public int status_primary;
            public int status_slave;
            public int fight_type;
            public int fight_league_id;
            public int fight_tournament_id;
            public int invited_user_id;
            public int current_round;
            public int bid_amount;
            public int deposit_amount;
            public int current_topic_id;
            public int[] blocked_topic_ids;
            public int status;
            public int winner_id;
            public int win_type;
            public Player Owner;    //player
            public Player Oponent;  //opponent
            /// <summary>
            /// These three are strings kept beside the numeric fight_league_id, fight_tournament_id
            /// and bot_difficulty_id; nothing here keeps the string and numeric forms in step.
            /// </summary>
            public string League;
            public string Tournament;
            public string BotDifficulty;
        }
        /// <summary>
        /// Envelope for a single Player: result holds the record, and error_code and error_msg sit
        /// beside it.
        /// </summary>
        [Serializable]
        public class PlayerJSON
        {
            public Player result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Full user record. Here socket_id is an int and vk_uid and fb_uid are strings.
        /// UpdateUserResultData stores socket_id as a string, and WinRateData and Participaint
        /// store vk_uid and fb_uid as ints, so values can't be copied between these classes without
        /// conversion.
        /// </summary>
        [Serializable]
        public class Player
        {
            public string name;
            public int created_at;
            public int updated_at;
            public int id;
            public string first_name;
            public string last_name;
            public string email;
            public string profile_img;
            public string password;
            public string remember_token;
            public string locale;
            public string currency;
            public int balance;
            public int socket_id;
            public bool is_online;
            public int game_rate;
            public int games_played;
            public string vk_uid;
            public string fb_uid;
            public string vk_token;
            public string fb_token;
            public int account_type;
            public int league_id;
        }
        /// <summary>
        /// Match configuration that arrives only inside RoomInfoResult next to room_info, so it is
        /// available from a RoomInfoJSON response and not from RoomInfoArrayJSON.
        /// </summary>
        [Serializable]
        public class Settings
        {
              public int rounds_number;
              public int questions_per_round;
              public int round_delay;
              public int topics_to_block;
              public int round_playtime;
              public int round_delay_main;
        }
        /// <summary>
        /// Envelope whose result is an array of Flow records rather than a single object.
        /// </summary>
        [Serializable]
        public class FlowJSON
        {
           public Flow[] result;
           public int error_code;
           public string error_msg;
        }
        /// <summary>
        /// Push-style wrapper: the payload sits under data, with no error_code or error_msg.
        /// </summary>
        [Serializable]
        public class RoomUpdateFlowJSON
        {
            public RoomUpdateFlow data;
        }
        /// <summary>
        /// Carries one FightFlow step for room_id together with answerer_user_id, which is kept
        /// apart from the step's own user_id.
        /// </summary>
        [Serializable]
        public class RoomUpdateFlow
        {
            public int room_id;
            public FightFlow fight_flow;
            public int answerer_user_id;

        }
        /// <summary>
        /// Same keys as Flow, but without its nested objects and with time_spent as an int rather
        /// than a float, so moving a Flow value into it needs an explicit cast.
        /// </summary>
        [Serializable]
        public class FightFlow
        {
            public int id;
            public int room_id;
            public int user_id;
            public int round_id;
            public int question_id;
            public int question_index;
            public int answer_id;
            public bool is_right;
            public int time_spent;
            public int status;
        }
        [Serializable]
        public class ChatMessageJSON
        {
            public ChatMessageData data;
        }
        [Serializable]
        public class ChatMessageData
        {
            public Message message; 
        }
        /// <summary>
        /// Step record with nested objects attached. The id fields start at -1, but id, is_right
        /// and status have no default, so an unset id reads as 0 and an unset is_right as false.
        /// </summary>
        [Serializable]
        public class Flow
        {
            public int id;
            public int room_id = -1;
            public int user_id = -1;
            public int round_id = -1;
            public int question_id = -1;
            public int question_index = -1;
            public int answer_id = -1;
            /// <summary>
            /// A float here, unlike the int time_spent in FightFlow; -1 marks a time that was never
            /// filled.
            /// </summary>
            public float time_spent = -1;
            public bool is_right;
            public int status;
            public Question Question;
           public Answer SelectedAnswer;
           public Round CurrentRound;
           public UserInfo Participant;
        }
        /// <summary>
        /// Question text with its topic and its answer list. topic_id starts at -1, and the lookups
        /// below guard every read of Answers.
        /// </summary>
        [Serializable]
        public class Question
        {
            public int topic_id = -1;
            public string topic_name;
            public string question_name;
            public string question_text;
            public Answer[] Answers;
            public Topic Topic;
            /// <summary>
            /// True only when Answers is non-null and index lies in 0 to Length - 1. The null test
            /// comes first so Length is never read on a null array. With three answers, index 2
            /// gives true, while 3 and -1 give false.
            /// </summary>
            public bool AnswerExists(int index)
            {
                return Answers != null && Answers.Length > index && index > -1 ;
            }
            /// <summary>
            /// Uses AnswerExists as the bounds check and falls back to string.Empty. With three
            /// answers, index 5 or a null Answers array returns the empty string. A valid index
            /// returns that answer's answer_text as stored, which can itself be null.
            /// </summary>
            public string AnswerText(int index)
            {
                string t = string.Empty;
                if(AnswerExists(index))
                {
                    t = Answers[index].answer_text;
                }
                return t;
            }
        }
        /// <summary>
        /// One answer option. is_right flags it as correct, and question_id starts at -1 until set.
        /// </summary>
        [Serializable]
        public class Answer
        {
            public int id;
            public string answer_text;
            public bool is_right;
            public int question_id = -1;
        }
        /// <summary>
        /// Topic name with its category; category_id starts at -1 so an unset category differs from
        /// id 0.
        /// </summary>
        [Serializable]
        public class Topic
        {
            public string topic_name;
            public int category_id = -1;
        }

        /// <summary>
        /// room_id and round_index start at -1, but winner_id has no default and reads as 0 when
        /// unset.
        /// </summary>
        [Serializable]
        public class Round
        {
            public int room_id = -1;
            public int round_index = -1;
            public int winner_id;
        }
        /// <summary>
        /// Data wrapper for the end of a round; the payload carries both sides' scores.
        /// </summary>
        [Serializable]
        public class RoomRoundFinishedJSON
        {
            public RoomRoundFinishedData data;
        }
        /// <summary>
        /// win_type is a string here, unlike the int in RoomInfo and FightFinishedData.
        /// </summary>
        [Serializable]
        public class RoomRoundFinishedData
        {
            public int room_id;
            public int current_round;
            public int winner_id;
            public string win_type;
            public int primary_user_score;
            public int slave_user_score;
        }

        /// <summary>
        /// End-of-fight result, reached either directly through RoomFightFinishedJSON.data or one
        /// level deeper through OnRoomFightFinishedRateData.fightFinishedData. Every field starts
        /// at -1, so checking a field against -1 tells whether the payload supplied it.
        /// </summary>
        [Serializable]
        public class FightFinishedData
        {
            public int user_id = -1;
            public int room_id = -1;
            public int current_round = -1;
            public int winner_id = -1;
            public int win_type = -1;
            public int your_win_amount = -1;
            public int rate_delta = -1;
            public int primary_user_score = -1;
            public int slave_user_score = -1;
        }
        /// <summary>
        /// Next-round signal whose data carries nothing but room_id.
        /// </summary>
        [Serializable]
        public class RoomNextRoundJSON
        {
            public RoomNextRoundData data;
        }
        [Serializable]
        public class RoomNextRoundData
        {
            public int room_id;
        }
        [Serializable]
        public class RoomFightFinishedJSON
        {
            public FightFinishedData data;
        }
        /// <summary>
        /// Chat message. The ids start at -1, and updated_at and created_at are strings, unlike the
        /// int timestamps in MessageData and Conversation.
        /// </summary>
        [Serializable]
        public class Message
        {
            public int conversation_id = -1;
            public int user_id = -1;
            public int type = -1;
            public int room_id= -1;
            public string body;
            public string updated_at;
            public string created_at;
            public UserInfo User;
        }
        /// <summary>
        /// user_id with the add_sum amount; it arrives nested inside
        /// UserBalanceIncreasedData.increasedBalanceData.
        /// </summary>
        [Serializable]
        public class UserDataIncreased
        {
            public int user_id;
            public int add_sum;
        }
        /// <summary>
        /// Envelope for a list of rooms; unlike RoomInfoJSON it carries no Settings.
        /// </summary>
        [Serializable]
        public class RoomInfoArrayJSON
        {
            public RoomInfo[] result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Envelope whose result pairs a room with its Settings through RoomInfoResult.
        /// </summary>
        [Serializable]
        public class RoomInfoJSON
        {
            public RoomInfoResult result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class RoomInfoResult
        {
            public Settings settings;
            public RoomInfo room_info;
        }
        /// <summary>
        /// Envelope for the category list, with topics nested inside each category.
        /// </summary>
        [Serializable]
        public class CategoryJSON
        {
            public Category[] result;
            public int error_code;
            public string error_msg;

        }
        /// <summary>
        /// The Topics field holds Subcategory records, and each of them repeats its own
        /// category_id.
        /// </summary>
        [Serializable]
        public class Category
        {
            public int id;
            public string category_name;
            public Subcategory[] Topics;
        }
        [Serializable]
        public class Subcategory
        {
            public int id;
            public string topic_name;
            public int category_id;
        }
        /// <summary>
        /// Data wrapper carrying user_id and balance, with no error fields.
        /// </summary>
        [Serializable]
        public class UserChangeBalanceJSON
        {
            public UserChangeBalanceData data;
        }
        [Serializable]
        public class UserChangeBalanceData
        {
            public int user_id;
            public int balance;
        }
        /// <summary>
        /// Data wrapper that nests the increase one level deeper, in UserDataIncreased.
        /// </summary>
        [Serializable]
        public class UserBalanceIncreasedJSON
        {
            public UserBalanceIncreasedData data;
        }
        [Serializable]
        public class UserBalanceIncreasedData
        {
            public UserDataIncreased increasedBalanceData;
        }
        [Serializable]
        public class CurrencyJSON
        {
            public Currency[] result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// A setting entry: setting_value is a float paired with setting_name and currency_name,
        /// and id starts at -1.
        /// </summary>
        [Serializable]
        public class Currency
        {
            public int id = -1;
            public string setting_name;
            public float setting_value;
            public string currency_name;
        }

        /// <summary>
        /// Envelope for a single Operation record.
        /// </summary>
        public class OperationJSON
        {
            public Operation result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Every field starts at -1, so any of them left at -1 was not supplied.
        /// </summary>
        [Serializable]
        public class Operation
        {
            public int id = -1;
            public int user_id = -1;
            public int operation_user_id = -1;
            public int operation_type = -1;
            public int operation_sum = -1;
            public int state = -1;
        }

        /// <summary>
        /// Envelope whose result wraps the conversation one level down, in ConversationResult.
        /// </summary>
        [Serializable]
        public class ConversationJSON
        {
            public ConversationResult result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class ConversationResult
        {
            public Conversation conversation;
        }
        /// <summary>
        /// Conversation header with int timestamps. Row repeats these fields and adds
        /// ConversationUsers.
        /// </summary>
        [Serializable]
        public class Conversation
        {
            public int updated_at;
            public int created_at;
            public int id;
            public string name;
            public string last_message;
            public int author_id;
        }
        [Serializable]
        public class FriendListJSON
        {
            public Friend[] result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// A link between user_id and connected_user_id, with connection_type and the connected
        /// user's record nested.
        /// </summary>
        [Serializable]
        public class Friend
        {
            public int id;
            public int user_id;
            public int connected_user_id;
            public int connection_type;
            public UserInfo UserConnected;
        }

        /// <summary>
        /// Envelope holding an array of user records.
        /// </summary>
        [Serializable]
        public class FoundedUsersJSON
        {
            public UserInfo[] result;
            public int error_code;
            public string error_msg;
        }

        /// <summary>
        /// Two-level wrapper: the FightFinishedData sits at data.fightFinishedData, not directly
        /// under data as in RoomFightFinishedJSON.
        /// </summary>
        [Serializable]
        public class OnRoomFightFinishedRateJSON
        {
            public OnRoomFightFinishedRateData data;
        }
        [Serializable]
        public class OnRoomFightFinishedRateData
        {
            public FightFinishedData fightFinishedData;
        }

        /// <summary>
        /// Data wrapper naming the room and the user who cancelled it.
        /// </summary>
        [Serializable]
        public class FightCanceledJson
        {
            public FightCanceledData data;
        }
        [Serializable]
        public class FightCanceledData
        {
            public int room_id;
            public int canceled_user_id;
        }
        /// <summary>
        /// Envelope whose result is a page of conversations: count comes as its own field, separate
        /// from the rows array.
        /// </summary>
        [Serializable]
        public class DialogueJSON
        {
            public DialogueData result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class DialogueData
        {
            public int count;
            public Row[] rows;
        }
        /// <summary>
        /// Conversation fields as in Conversation, plus the participants of that conversation.
        /// </summary>
        [Serializable]
        public class Row
        {
            public int updated_at;
            public int created_at;
            public int id;
            public string name;
            public string last_message;
            public int author_id;
            public ConversationUser[] ConversationUsers;
        }
        /// <summary>
        /// Participant entry with per-user is_private and is_blocked flags and the nested user
        /// record.
        /// </summary>
        [Serializable]
        public class ConversationUser
        {
            public int id;
            public int user_id;
            public int conversation_id;
            public bool is_private;
            public bool is_blocked;
            public UserInfo User;
        }
        /// <summary>
        /// Data wrapper carrying a user id and the number of new messages for that user.
        /// </summary>
        [Serializable]
        public class ChatNotificationJSON
        {
            public ChatNotificationData data;
        }
        [Serializable]
        public class ChatNotificationData
        {
            public int user_id;
            public int count_new_messages;
        }
        /// <summary>
        /// Envelope for an array of statistic values, each with its nested UserStatType describing
        /// it.
        /// </summary>
        [Serializable]
        public class UserStatisticJSON
        {
            public UserStatisticData[] result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class UserStatisticData
        {
            public int id;
            public int user_id;
            public int type_id;
            public int statistic_value;
            public UserStatType UserStatType;
        }
        [Serializable]
        public class UserStatType
        {
            public int id;
            public string statistic_name;
            public string statistic_description;
        }
        /// <summary>
        /// Envelope whose result is a bare int rather than an object.
        /// </summary>
        [Serializable]
        public class RemoveFriendJSON
        {
            public int result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// The result is a topic-shaped record (topic_name, category_id) with its category nested.
        /// </summary>
        [Serializable]
        public class AddToBlacklistJSON
        {
            public AddToBlacklistData result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class AddToBlacklistData
        {
            public int id;
            public string topic_name;
            public int category_id;
            public StatisticCategory Category;
        }
        [Serializable]
        public class StatisticCategory
        {
            public int id;
            public string category_name;
        }
        /// <summary>
        /// Envelope for per-topic answer statistics.
        /// </summary>
        [Serializable]
        public class UserStatisticTopicsJSON
        {
            public UserStatisticTopicData[] result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Right and wrong answer totals for one topic, with the topic and its category nested.
        /// </summary>
        [Serializable]
        public class UserStatisticTopicData
        {
            public int user_id;
            public string category_name;
            public int total_right_answers;
            public int total_wrong_answers;
            public StatisticTopic Topic;
        }
        [Serializable]
        public class StatisticTopic
        {
            public int id;
            public string topic_name;
            public int category_id;
            public StatisticCategory Category;
        }
        /// <summary>
        /// Envelope for the updated user record.
        /// </summary>
        [Serializable]
        public class UpdateUserResultJSON
        {
            public UpdateUserResultData result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Same fields as Player except socket_id, which is a string here.
        /// </summary>
        [Serializable]
        public class UpdateUserResultData
        {
            public string name;
            public int created_at;
            public int updated_at;
            public int id;
            public string first_name;
            public string last_name;
            public string email;
            public string profile_img;
            public string password;
            public string remember_token;
            public string locale;
            public string currency;
            public int balance;
            public string socket_id;
            public bool is_online;
            public int game_rate;
            public int games_played;
            public string vk_uid;
            public string fb_uid;
            public string vk_token;
            public string fb_token;
            public int account_type;
            public int league_id;
        }
        /// <summary>
        /// Envelope for one conversation together with its messages and participants.
        /// </summary>
        [Serializable]
        public class ConversationInfoJSON
        {
            public ConversationInfoData result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Conversation header fields plus a Messages array and a ConversationUsers array.
        /// </summary>
        [Serializable]
        public class ConversationInfoData
        {
            public int updated_at;
            public int created_at;
            public int id;
            public string name;
            public string last_message;
            public int author_id;
            public MessageData[] Messages;
            public ConversationUserData[] ConversationUsers;
        }
        /// <summary>
        /// Message with int timestamps, unlike Message, which stores them as strings; the other
        /// numeric fields have no -1 defaults.
        /// </summary>
        [Serializable]
        public class MessageData
        {
            public int updated_at;
            public int created_at;
            public int id;
            public string body;
            public int conversation_id;
            public int user_id;
            public int type;
            public int room_id;
            public UserInfo User;
        }
        [Serializable]
        public class ConversationUserData
        {
            public int id;
            public int user_id;
            public int conversation_id;
            public bool is_private;
            public bool is_blocked;
            public UserInfo User;
        }

        /// <summary>
        /// Envelope holding an array of user records.
        /// </summary>
        [Serializable]
        public class RatingJSON
        {
            public UserInfo[] result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Envelope for an array of WinRateData.
        /// </summary>
        [Serializable]
        public class WinRateJSON
        {
          public WinRateData[] result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// User fields with vk_uid and fb_uid as ints, plus win_rate and two arrays of WinRateStat
        /// entries.
        /// </summary>
        [Serializable]
        public class WinRateData
        {
            public string name;
            public int created_at;
            public int updated_at;
            public int id;
            public string first_name;
            public string last_name;
            public string email;
            public string profile_img;
            public string password;
            public string remember_token;
            public string locale;
            public string currency;
            public int balance;
            public int socket_id;
            public bool is_online;
            public int game_rate;
            public int games_played;
            public int vk_uid;
            public int fb_uid;
            public string vk_token;
            public string fb_token;
            public int account_type;
            public int league_id;
            public int win_rate;
            public WinRateStat[] stat_win;
            public WinRateStat[] stat_loose;
        }
        [Serializable]
        public class WinRateStat
        {
            public int id;
            public int user_id;
            public int type_id;
            public int statistic_value;
        }

        /// <summary>
        /// One stake option in a league: bid_amount together with win_score and loose_score.
        /// </summary>
        [Serializable]
        public class LeagueBidVariant
        {
            public int id;
            public int league_id;
            public int bid_amount;
            public int win_score;
            public int loose_score;
        }
        /// <summary>
        /// League header with its bid options nested in LeagueBidVariants.
        /// </summary>
        [Serializable]
        public class LeagueInfoData
        {
            public int is_active_to_date;
            public int id;
            public string league_name;
            public int comission_out;
            public int status;
            public LeagueBidVariant[] LeagueBidVariants;
        }
        [Serializable]
        public class LeagueInfoJSON
        {
            public LeagueInfoData result;
            public int error_code;
            /// <summary>
            /// error_msg is an object here, unlike the string error_msg in the other envelopes, so
            /// it has to be cast or converted before use as text.
            /// </summary>
            public object error_msg;
        }

        /// <summary>
        /// Same fields as LeagueInfoData without the LeagueBidVariants array.
        /// </summary>
        [Serializable]
        public class Participaint_LeagueInfo
        {
            public int is_active_to_date;
            public int id;
            public string league_name;
            public int comission_out;
            public int status;
        }
        /// <summary>
        /// User fields as in WinRateData, with vk_uid and fb_uid as ints.
        /// </summary>
        [Serializable]
        public class Participaint
        {
            public string name;
            public int created_at;
            public int updated_at;
            public int id;
            public string first_name;
            public string last_name;
            public string email;
            public string profile_img;
            public string password;
            public string remember_token;
            public string locale;
            public string currency;
            public int balance;
            public int socket_id;
            public bool is_online;
            public int game_rate;
            public int games_played;
            public int vk_uid;
            public int fb_uid;
            public string vk_token;
            public string fb_token;
            public int account_type;
            public int league_id;
        }
        /// <summary>
        /// A league entry: a user's cluster_number and score, with the league header and user
        /// record nested.
        /// </summary>
        [Serializable]
        public class ParticipaintsData
        {
            public int id;
            public int league_id;
            public int cluster_number;
            public int user_id;
            public int score;
            public Participaint_LeagueInfo League;
            public UserInfo User;
        }
        [Serializable]
        public class ParticipaintsJSON
        {
            public ParticipaintsData[] result;
            public int error_code;
            public string error_msg;
        }

        /// <summary>
        /// Id with the tournament type label.
        /// </summary>
        [Serializable]
        public class TournamentType
        {
            public int id;
            public string tournament_type;
        }
        /// <summary>
        /// Tournament summary with typed TournamentBid entries.
        /// </summary>
        [Serializable]
        public class TournamentListData
        {
            public int started_at;
            public int finished_at;
            public int id;
            public int tournament_type_id;
            public int league_id;
            public int deposit_amount;
            public int status;
            public TournamentType TournamentType;
            public TournamentBid[] TournamentBids;
        }
        [Serializable]
        public class TournamentBid
        {
            public int id;
            public int tournament_id;
            public int bid_amount;
        }
        [Serializable]
        public class TournamentListJSON
        {
            public TournamentListData[] result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class TournamentUser
        {
            public int created_at;
            public int id;
            public int user_id;
            public int tournament_id;
            public int current_score;
            public UserInfo User;
        }
        /// <summary>
        /// Tournament details. TournamentBids is a List of object here rather than the
        /// TournamentBid array used in TournamentListData, so the bids can't be read as
        /// TournamentBid without conversion. It also carries the user count and the receiving
        /// user's position and winner-list flag.
        /// </summary>
        [Serializable]
        public class TournamentData
        {
            public int started_at;
            public int finished_at;
            public int id;
            public int tournament_type_id;
            public int league_id;
            public int deposit_amount;
            public int status;
            public TournamentType TournamentType;
            public Participaint_LeagueInfo League;
            public List<object> TournamentBids;
            public TournamentUser[] TournamentUsers;
            public int count_users;
            public bool in_winner_list;
            public int your_tournament_position;
        }
        [Serializable]
        public class TournamentJSON
        {
            public TournamentData result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Envelope whose result is a bare bool.
        /// </summary>
        [Serializable]
        public class EnterTournamentResultJSON
        {
            public bool result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Message notification. updated_at is a string while created_at is an int, and read is an
        /// int rather than a bool.
        /// </summary>
        [Serializable]
        public class Notification
        {
            public string updated_at;
            public int created_at;
            public int id;
            public int user_id;
            public int message_id;
            public int conversation_id;
            public int read;
        }
        [Serializable]
        public class MessageNotificationsData
        {
            public int count;
            public Notification[] rows;
        }
        /// <summary>
        /// Envelope whose result is a count plus an array of notifications.
        /// </summary>
        [Serializable]
        public class MessageNotificationsJSON
        {
            public MessageNotificationsData result;
            public int error_code;
            public string error_msg;
        }
        /// <summary>
        /// Envelope for the cluster entry created for a user in a league.
        /// </summary>
        [Serializable]
        public class AddToClusterResultJSON
        {
            public AddToClusterResultData result;
            public int error_code;
            public string error_msg;
        }
        [Serializable]
        public class AddToClusterResultData
        {
            public int id;
            public int league_id;
            public int cluster_number;
            public int user_id;
            public int score;
        }
    }

}
