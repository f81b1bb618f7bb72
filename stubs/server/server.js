// Stand-in for the quiz-duel game's server, which cannot be had here. It serves the HTTP routes that
// src/ServerRequestManager.cs calls and pushes the Socket.IO events that src/ServerEventHandler.cs
// listens to (see the README). State is kept in memory only, seeded at start
// from seed.json beside this file (leagues, tournaments, currencies, categories with questions).
// Usage: node server.js [port]   (default 8485, bound to 127.0.0.1)
// Env: ROUND_DELAY_SECONDS (default 5), ROOM_OVERDUE_SECONDS (default 120); fractions allowed.
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const { Server } = require('socket.io');

const PORT = parseInt(process.argv[2], 10) || 8485;
const secs = (v, d) => (v !== undefined && v !== '' && Number.isFinite(+v) && +v >= 0 ? +v : d);
const ROUND_DELAY = secs(process.env.ROUND_DELAY_SECONDS, 5);
const ROOM_OVERDUE = secs(process.env.ROOM_OVERDUE_SECONDS, 120);

const seed = JSON.parse(fs.readFileSync(path.join(__dirname, 'seed.json'), 'utf8'));
const S = seed.settings;
const now = () => Math.floor(Date.now() / 1000);
const DAY = 86400, T0 = now();

// ---- state (all in memory)
const leagues = seed.leagues.map(l => ({ ...l, is_active_to_date: T0 + l.active_days * DAY }));
const tournaments = seed.tournaments.map(t => ({ ...t, started_at: T0 - t.started_days_ago * DAY, finished_at: T0 + t.finishes_in_days * DAY }));
const categories = seed.categories;
const topics = new Map(), questions = new Map();
for (const c of categories) for (const t of c.Topics) {
  topics.set(t.id, t);
  for (const q of t.questions) questions.set(q.id, { q, t });
}
const users = [], rooms = new Map(), conns = [], clusters = [], tusers = [];
const convs = [], convUsers = [], messages = [], notes = [], ops = [], files = new Map();
const seq = {};
const nid = k => (seq[k] = (seq[k] || 0) + 1);

// ---- helpers
class ApiError extends Error { constructor(code, msg) { super(msg); this.code = code; } }
const fail = (code, msg) => { throw new ApiError(code, msg); };
const int = (v, d) => { const n = parseInt(v, 10); return Number.isNaN(n) ? d : n; };
const pick = (o, keys) => Object.fromEntries(keys.filter(k => o[k] !== undefined).map(k => [k, o[k]]));
const shuffle = a => { for (let i = a.length - 1; i > 0; i--) { const j = Math.floor(Math.random() * (i + 1)); [a[i], a[j]] = [a[j], a[i]]; } return a; };
let io;
const emit = (name, data) => io.emit(name, { data });

const findUser = id => users.find(u => u.id === int(id));
const user = id => findUser(id) || fail(1, 'Пользователь не найден');
const league = id => leagues.find(l => l.id === int(id)) || fail(1, 'Лига не найдена');
const tournament = id => tournaments.find(t => t.id === int(id)) || fail(1, 'Турнир не найден');
const room = id => rooms.get(int(id)) || fail(1, 'Комната не найдена');
const leagueStatus = l => (now() > l.is_active_to_date ? 1 : l.status);

// ---- reply shapes (field names and types as the game's C# classes have them)
const PUB = ['id', 'name', 'first_name', 'last_name', 'email', 'profile_img', 'password', 'balance', 'is_online',
  'game_rate', 'games_played', 'account_type', 'league_id', 'created_at', 'updated_at'];
const player = u => pick(u, PUB);
const leagueShort = l => ({ is_active_to_date: l.is_active_to_date, id: l.id, league_name: l.league_name, comission_out: l.comission_out, status: leagueStatus(l) });
const tourType = t => ({ id: t.TournamentType.id, tournament_type: t.TournamentType.tournament_type });
const TU = ['created_at', 'id', 'user_id', 'tournament_id', 'current_score'];
function userInfo(u, extra) {
  const l = league(u.league_id);
  return { ...player(u), uid: u.id, win_rate: u.win_rate, has_bonus: u.has_bonus, ...extra,
    League: { ...leagueShort(l), LeagueBidVariants: l.LeagueBidVariants.map(v => ({ league_id: v.league_id, tournament_id: 0, bid_amount: v.bid_amount })) },
    TournamentUsers: tusers.filter(x => x.user_id === u.id).map(x => ({ ...pick(x, TU), TournamentType: tourType(tournament(x.tournament_id)) })) };
}
const ROOM = ['created_at', 'id', 'primary_user_id', 'slave_user_id', 'bot_difficulty_id', 'status_primary', 'status_slave',
  'fight_type', 'fight_league_id', 'fight_tournament_id', 'invited_user_id', 'current_round', 'bid_amount', 'deposit_amount',
  'current_topic_id', 'blocked_topic_ids', 'status', 'winner_id', 'win_type'];
function roomInfo(r) {
  const o = pick(r, ROOM);
  o.Owner = player(user(r.primary_user_id));
  if (r.slave_user_id) o.Oponent = player(user(r.slave_user_id));
  return o;
}
const roomReply = r => ({
  settings: { rounds_number: S.rounds_number, questions_per_round: S.questions_per_round, round_delay: Math.ceil(ROUND_DELAY),
    topics_to_block: S.topics_to_block, round_playtime: S.round_playtime, round_delay_main: S.round_delay_main },
  room_info: roomInfo(r) });
const FLOW = ['id', 'room_id', 'user_id', 'round_id', 'question_id', 'question_index', 'answer_id', 'is_right', 'time_spent', 'status'];
function flowOut(x) {
  const { q, t } = questions.get(x.question_id);
  return { ...pick(x, FLOW), Question: { topic_id: t.id, topic_name: t.topic_name, question_name: `Вопрос ${x.question_index + 1}`,
    question_text: q.question_text, Answers: q.Answers.map(a => pick(a, ['id', 'answer_text', 'is_right', 'question_id'])),
    Topic: { topic_name: t.topic_name, category_id: t.category_id } } };
}
const topicOut = t => pick(t, ['id', 'topic_name', 'category_id']);

// ---- money: every change of a balance is pushed as change-balance
function pay(u, delta) {
  if (!delta) return;
  u.balance += delta;
  u.updated_at = now();
  emit('user-notifications:change-balance', { user_id: u.id, balance: u.balance });
}
const needMoney = (u, sum) => u.balance < sum && fail(3, `Недостаточно TS: нужно ${sum}, на счёте ${u.balance}`);

// ---- users
function newUser(f) {
  const first = String(f.first_name || '').trim(), last = String(f.last_name || '').trim(), t = now();
  const u = { id: nid('user'), name: `${first} ${last}`.trim(), first_name: first, last_name: last, email: String(f.email || '').trim(),
    password: String(f.password || ''), profile_img: '', balance: S.start_balance, is_online: true, game_rate: S.start_game_rate,
    win_rate: 0, games_played: 0, wins: 0, losses: 0, draws: 0, account_type: int(f.account_type, 0), league_id: 0,
    has_bonus: false, created_at: t, updated_at: t, cats: {}, fb_token: f.fb_token, vk_token: f.vk_token };
  users.push(u);
  return u;
}
const GUEST = 1;
const sameText = (a, b) => String(a).trim().toLowerCase() === String(b).trim().toLowerCase();
const nameTaken = (name, self) => users.some(u => u !== self && u.account_type !== GUEST && sameText(u.name, name));
const emailTaken = (email, self) => users.some(u => u !== self && u.email && sameText(u.email, email));

// ---- rooms and fights
const playing = rid => { const r = room(rid); if (r.status !== 1) fail(4, 'Игра в этой комнате не идёт'); return r; };
function member(r, uid) {
  uid = int(uid);
  if (!uid || (uid !== r.primary_user_id && uid !== r.slave_user_id)) fail(4, 'Вы не участник этой игры');
  return uid;
}
const chooser = r => (r.current_round % 2 ? r.primary_user_id : r.slave_user_id);
function take(r, u) {
  r.paid[u.id] = r.bid_amount;
  r.deposit_amount += r.bid_amount;
  pay(u, -r.bid_amount);
}
function refund(r) {
  for (const [uid, sum] of Object.entries(r.paid)) pay(user(uid), sum);
  r.paid = {};
}
function overdue(r) {
  if (r.status !== 0) return;
  r.status = 4;
  refund(r);
  emit('fight-room:room-overdue', { room_id: r.id });
}
function winScore(r) {
  if (r.fight_type === 2) {
    const v = leagues.flatMap(l => l.LeagueBidVariants).find(v => v.league_id === r.fight_league_id && v.bid_amount === r.bid_amount);
    if (v) return v;
  }
  return { win_score: S.fast_win_score, loose_score: S.fast_win_score };
}

function finishRound(r) {
  const n = r.round.n;
  r.round.done = true;
  const right = uid => r.flows.filter(x => x.round_id === n && x.user_id === uid && x.is_right).length;
  const p = right(r.primary_user_id), s = right(r.slave_user_id);
  const winner = p > s ? r.primary_user_id : s > p ? r.slave_user_id : 0;
  r.results.push({ n, winner });
  emit('fight-room:room-round-finished', { room_id: r.id, current_round: n, winner_id: winner, win_type: winner ? '0' : '1',
    primary_user_score: p, slave_user_score: s });
  r.timer = setTimeout(() => {
    if (r.status !== 1) return;
    if (n >= S.rounds_number) return endFight(r);
    r.current_round = n + 1;
    r.round = null;
    r.banned = r.nextBanned;
    emit('fight-room:set-topic-next-round', { room_id: r.id });
  }, ROUND_DELAY * 1000);
}

// Counts a fight that ended with both players in it: games, wins, win rate, answers per category,
// league cluster score and tournament score.
function record(r, winner) {
  const ws = winScore(r);
  for (const uid of [r.primary_user_id, r.slave_user_id]) {
    const u = user(uid);
    u.games_played++;
    if (!winner) u.draws++; else if (winner.id === uid) u.wins++; else u.losses++;
    u.win_rate = Math.round((100 * u.wins) / u.games_played);
    for (const x of r.flows) {
      if (x.user_id !== uid || !x.status) continue;
      const { t } = questions.get(x.question_id);
      const st = (u.cats[t.category_id] = u.cats[t.category_id] || { right: 0, wrong: 0 });
      st.topic_id = t.id;
      x.is_right ? st.right++ : st.wrong++;
    }
    if (!winner) continue;
    const won = winner.id === uid;
    const c = r.fight_type === 2 && clusters.find(c => c.user_id === uid && c.league_id === r.fight_league_id);
    if (c) c.score = Math.max(0, c.score + (won ? ws.win_score : -ws.loose_score));
    const tu = r.fight_type === 3 && won && tusers.find(x => x.user_id === uid && x.tournament_id === r.fight_tournament_id);
    if (tu) tu.current_score += ws.win_score;
  }
}

function endFight(r) {
  clearTimeout(r.timer);
  const owner = user(r.primary_user_id), slave = user(r.slave_user_id);
  const pw = r.results.filter(x => x.winner === owner.id).length, sw = r.results.filter(x => x.winner === slave.id).length;
  const winner = pw > sw ? owner : sw > pw ? slave : null;
  const score = winScore(r).win_score;
  r.status = 2;
  r.winner_id = winner ? winner.id : 0;
  r.win_type = winner ? 0 : 1;
  const out = new Map();
  for (const u of [owner, slave]) {
    const win = !winner ? r.paid[u.id] || 0 : u === winner ? r.deposit_amount : 0;
    const delta = !winner ? 0 : u === winner ? score : -score;
    u.game_rate += delta;
    out.set(u, { win, delta });
  }
  r.paid = {};
  record(r, winner);
  for (const [u, o] of out) {
    const d = { user_id: u.id, room_id: r.id, current_round: r.current_round, winner_id: r.winner_id, win_type: r.win_type,
      your_win_amount: o.win, rate_delta: o.delta, primary_user_score: pw, slave_user_score: sw };
    emit('user-notifications:room-fight-finished', d);
    emit('user-notifications:room-fight-finished-rate', { fightFinishedData: d });
  }
  for (const [u, o] of out) pay(u, o.win);
}

// ---- chat
const CONV = ['id', 'name', 'last_message', 'author_id', 'created_at', 'updated_at'];
const blocked = (by, uid) => conns.some(x => x.user_id === by && x.connected_user_id === uid && x.connection_type === 1);
function convUserOut(cu) {
  const other = convUsers.find(x => x.conversation_id === cu.conversation_id && x.user_id !== cu.user_id);
  return { ...pick(cu, ['id', 'user_id', 'conversation_id', 'is_private']), is_blocked: !!other && blocked(other.user_id, cu.user_id),
    User: userInfo(user(cu.user_id)) };
}
const MSG = ['id', 'conversation_id', 'user_id', 'type', 'room_id', 'body', 'created_at', 'updated_at'];
const messageData = m => ({ ...pick(m, MSG), User: userInfo(user(m.user_id)) });
const messageEvent = m => ({ ...pick(m, MSG.slice(1, 6)), created_at: String(m.created_at), updated_at: String(m.updated_at), User: userInfo(user(m.user_id)) });
const unread = uid => notes.filter(n => n.user_id === uid && !n.read);
const conversation = id => convs.find(c => c.id === int(id)) || fail(1, 'Диалог не найден');
function convMember(c, uid) {
  const cu = convUsers.find(x => x.conversation_id === c.id && x.user_id === int(uid));
  return cu || fail(4, 'Вы не участник этого диалога');
}

// ---- routes: [pattern, handler(fields, params, files)] -> result, or throws ApiError
const routes = [];
const on = (pattern, fn) => routes.push([new RegExp('^' + pattern.replace(/:\w+/g, '([^/]+)') + '/?$'), fn]);

on('/users/sign-up', f => {
  const guest = int(f.account_type, 0) === GUEST;
  const name = `${String(f.first_name || '').trim()} ${String(f.last_name || '').trim()}`.trim();
  if (!guest) {
    if (!String(f.email || '').trim() || !f.password || !name) fail(3, 'Заполните имя, email и пароль');
    if (emailTaken(f.email)) fail(2, 'Пользователь с таким email уже существует');
    if (nameTaken(name)) fail(1, 'Пользователь с таким именем уже существует');
  }
  return { uid: newUser(f).id };
});
on('/users/sign-in', f => {
  const u = String(f.email || '').trim() && users.find(u => u.email && sameText(u.email, f.email));
  if (!u) fail(1, 'Пользователь с этим email не найден');
  if (u.password !== String(f.password || '')) fail(2, 'Неверный пароль');
  u.is_online = true;
  return { uid: u.id };
});
on('/users/signup-social/:net', (f, [net]) => {
  const key = net + '_token', token = String(f[key] || '');
  if (!token) fail(2, 'Не передан токен соцсети');
  let u = users.find(u => u[key] === token), created = !u;
  if (!u) {
    u = newUser({ [key]: token, account_type: net === 'fb' ? 2 : 3, first_name: 'Игрок', last_name: net === 'fb' ? 'Facebook' : 'ВКонтакте' });
    u.name = `${u.name} ${u.id}`;
    u.last_name = `${u.last_name} ${u.id}`;
  }
  u.is_online = true;
  return userInfo(u, { just_created: created });
});
on('/users/get-user-info/:uid', (f, [uid]) => userInfo(user(uid)));
on('/users/update/:uid', (f, [uid]) => {
  const u = user(uid);
  const first = f.first_name !== undefined ? String(f.first_name).trim() : u.first_name;
  const last = f.last_name !== undefined ? String(f.last_name).trim() : u.last_name;
  const name = `${first} ${last}`.trim();
  if (f.email !== undefined) {
    if (!String(f.email).trim()) fail(2, 'Email не может быть пустым');
    if (emailTaken(f.email, u)) fail(2, 'Этот email уже занят другим пользователем');
  }
  if (name !== u.name && u.account_type !== GUEST && nameTaken(name, u)) fail(1, 'Это имя уже занято другим пользователем');
  if (f.password !== undefined) {
    if (String(f.old_password ?? '') !== u.password) fail(2, 'Неверный старый пароль');
    if (!String(f.password)) fail(2, 'Новый пароль не может быть пустым');
    u.password = String(f.password);
  }
  Object.assign(u, { first_name: first, last_name: last, name, updated_at: now() });
  if (f.email !== undefined) u.email = String(f.email).trim();
  return player(u);
});
on('/users/search', f => {
  const s = String(f.search_string || '').trim().toLowerCase();
  return s ? users.filter(u => u.name.toLowerCase().includes(s)).map(u => userInfo(u)) : [];
});
on('/users/get-user-connections/:uid/:type', (f, [uid, type]) => {
  const u = user(uid), t = int(type, 0);
  return conns.filter(x => x.user_id === u.id && (t === 0 || x.connection_type === t))
    .map(x => ({ ...x, UserConnected: userInfo(user(x.connected_user_id)) }));
});
on('/users/set-user-connection/:uid', (f, [uid]) => {
  const u = user(uid), o = user(f.connected_user_id), type = int(f.type, 0);
  if (u === o) fail(2, 'Нельзя добавить самого себя');
  if (type !== 0 && type !== 1) fail(2, 'Неизвестный тип связи');
  let x = conns.find(x => x.user_id === u.id && x.connected_user_id === o.id);
  if (!x) conns.push((x = { id: nid('conn'), user_id: u.id, connected_user_id: o.id, connection_type: type }));
  x.connection_type = type;
  return { ...x, UserConnected: userInfo(o) };
});
on('/users/delete-user-connection/:uid', (f, [uid]) => {
  const u = user(uid), i = conns.findIndex(x => x.user_id === u.id && x.connected_user_id === int(f.connected_user_id));
  if (i < 0) fail(1, 'Этого пользователя нет в вашем списке');
  conns.splice(i, 1);
  return 1;
});
on('/users/get-user-statistics/:uid', (f, [uid]) => {
  const u = user(uid), values = { 1: u.games_played, 2: u.wins, 3: u.losses, 4: u.win_rate };
  return seed.stat_types.map(t => ({ id: u.id * 10 + t.id, user_id: u.id, type_id: t.id, statistic_value: values[t.id], UserStatType: t }));
});
on('/users/get-user-statistics-categories/:uid', (f, [uid]) => {
  const u = user(uid);
  return categories.filter(c => u.cats[c.id]).map(c => {
    const st = u.cats[c.id], t = topics.get(st.topic_id);
    return { user_id: u.id, category_name: c.category_name, total_right_answers: st.right, total_wrong_answers: st.wrong,
      Topic: { ...topicOut(t), Category: { id: c.id, category_name: c.category_name } } };
  });
});
function places(range, order) {
  const m = /^(\d+)_(\d+)$/.exec(range) || fail(2, 'Неверный диапазон мест');
  return [...users].sort((a, b) => order(a, b) || a.id - b.id).slice(+m[1], +m[2]);
}
on('/users/get-users-rates/:range', (f, [range]) => places(range, (a, b) => b.game_rate - a.game_rate).map(u => userInfo(u)));
on('/users/get-users-winrates/:range', (f, [range]) =>
  places(range, (a, b) => b.win_rate - a.win_rate || b.games_played - a.games_played).map(u => ({ ...player(u), win_rate: u.win_rate,
    stat_win: [{ id: u.id * 10 + 2, user_id: u.id, type_id: 2, statistic_value: u.wins }],
    stat_loose: [{ id: u.id * 10 + 3, user_id: u.id, type_id: 3, statistic_value: u.losses }] })));
on('/users/upload-photo/:uid', (f, [uid], up) => {
  const u = user(uid);
  if (!up.avatar || !up.avatar.data.length) fail(2, 'Файл аватара не получен');
  u.profile_img = `uploads/${u.id}_avatar.jpg`;
  u.updated_at = now();
  files.set(u.profile_img, up.avatar.data);
  return userInfo(u);
});
on('/users/set_bonus/:uid', (f, [uid]) => {
  const u = user(uid);
  if (u.has_bonus) fail(4, 'Бонус уже получен');
  u.has_bonus = true;
  pay(u, S.bonus_amount);
  emit('user-notifications:balance-increased', { increasedBalanceData: { user_id: u.id, add_sum: S.bonus_amount } });
  return true;
});

on('/fight/create', f => {
  const u = user(f.primary_user_id), type = int(f.fight_type, 0), bid = int(f.bid_amount, 0);
  if (![1, 2, 3].includes(type)) fail(2, 'Неизвестный тип игры');
  if (bid < 0) fail(2, 'Неверная ставка');
  const invited = int(f.invited_user_id, 0) > 0 ? int(f.invited_user_id) : Math.max(0, int(f.slave_user_id, 0));
  if (invited && user(invited) === u) fail(2, 'Нельзя вызвать на бой самого себя');
  const leagueId = type === 2 ? league(int(f.fight_league_id, u.league_id)).id : int(f.fight_league_id, 0);
  const tourId = type === 3 ? tournament(f.fight_tournament_id).id : int(f.fight_tournament_id, 0);
  needMoney(u, bid);
  const r = { id: nid('room'), created_at: now(), primary_user_id: u.id, slave_user_id: 0, bot_difficulty_id: 0, status_primary: 1,
    status_slave: 0, fight_type: type, fight_league_id: leagueId, fight_tournament_id: tourId, invited_user_id: invited, current_round: 1,
    bid_amount: bid, deposit_amount: 0, current_topic_id: 0, blocked_topic_ids: [], status: 0, winner_id: 0, win_type: 0,
    paid: {}, flows: [], results: [], round: null, banned: [], nextBanned: [] };
  rooms.set(r.id, r);
  take(r, u);
  r.timer = setTimeout(() => overdue(r), ROOM_OVERDUE * 1000);
  emit('fight-room:room-created', { room_id: r.id, fight_type: type });
  if (invited) emit('user-notifications:fight-request', { message: { user_id: invited, room_id: r.id } });
  return roomReply(r);
});
on('/fight/find-rooms/:type', (f, [type]) => {
  const t = int(type, 0), bid = int(f.bid_amount, 0);
  return [...rooms.values()].filter(r => r.status === 0 && r.fight_type === t && (t !== 2 || !bid || r.bid_amount === bid)).map(roomInfo);
});
on('/fight/get-room-info/:rid', (f, [rid]) => roomReply(room(rid)));
on('/fight/join/:rid', (f, [rid]) => {
  const r = room(rid), u = user(f.user_id);
  if (r.primary_user_id === u.id) fail(4, 'Нельзя войти в свою комнату');
  if (r.status !== 0) fail(4, r.status === 1 ? 'Комната уже заполнена' : 'Игра в этой комнате уже закончилась');
  if (r.invited_user_id && r.invited_user_id !== u.id) fail(4, 'Эта комната для другого игрока');
  needMoney(u, r.bid_amount);
  clearTimeout(r.timer);
  Object.assign(r, { slave_user_id: u.id, status_slave: 1, status: 1 });
  take(r, u);
  emit('fight-room:room-user-joined', { room_id: r.id, user_joined: u.id });
  return roomReply(r);
});
on('/fight/play/:rid/start_select_topic', (f, [rid]) => {
  const r = playing(rid);
  if (member(r, f.user_id) !== chooser(r)) fail(4, 'Сейчас тему выбирает соперник');
  if (r.round) fail(4, 'Тема этого раунда уже выбрана');
  return categories.filter(c => !r.banned.includes(c.id)).map(c => ({ id: c.id, category_name: c.category_name, Topics: c.Topics.map(topicOut) }));
});
on('/fight/play/:rid/set_selected_topics', (f, [rid]) => {
  const r = playing(rid);
  if (member(r, f.user_id) !== chooser(r)) fail(4, 'Сейчас тему выбирает соперник');
  if (r.round) fail(4, 'Тема этого раунда уже выбрана');
  const t = topics.get(int(f.current_topic_id)) || fail(1, 'Тема не найдена');
  if (r.banned.includes(t.category_id)) fail(4, 'Эта категория заблокирована в этом раунде');
  const bans = String(f.blocked_topic_ids || '').split(',').map(s => int(s)).filter(id => categories.some(c => c.id === id));
  r.nextBanned = [...new Set(bans)];
  r.blocked_topic_ids = r.nextBanned;
  r.current_topic_id = t.id;
  r.round = { n: r.current_round, done: false };
  const qs = shuffle(t.questions.map(q => q.id)).slice(0, S.questions_per_round);
  for (const uid of [r.primary_user_id, r.slave_user_id]) {
    qs.forEach((qid, i) => r.flows.push({ id: nid('flow'), room_id: r.id, user_id: uid, round_id: r.current_round, question_id: qid,
      question_index: i, answer_id: -1, time_spent: 0, is_right: false, status: 0 }));
  }
  emit('fight-room:room-round-started', { room_id: r.id, current_round: r.current_round });
  return true;
});
on('/fight/play/:rid/get_questions', (f, [rid]) => {
  const r = room(rid), uid = member(r, f.user_id);
  if (!r.round) fail(4, 'Раунд ещё не начался: тема не выбрана');
  return r.flows.filter(x => x.user_id === uid && x.round_id === r.round.n).sort((a, b) => a.question_index - b.question_index).map(flowOut);
});
on('/fight/play/:rid/set_answer', (f, [rid]) => {
  const r = playing(rid);
  const x = r.flows.find(x => x.id === int(f.fight_flow_id)) || fail(1, 'Вопрос не найден');
  if (f.user_id !== undefined && int(f.user_id) !== x.user_id) fail(4, 'Это вопрос другого игрока');
  if (!r.round || r.round.done || x.round_id !== r.round.n) fail(4, 'Этот раунд уже закончился');
  if (x.status) fail(4, 'Ответ на этот вопрос уже принят');
  const a = questions.get(x.question_id).q.Answers.find(a => a.id === int(f.answer_id));
  Object.assign(x, { answer_id: int(f.answer_id, -1), is_right: !!(a && a.is_right), status: 1,
    time_spent: Math.max(0, Math.round(parseFloat(f.time_spent) || 0)) });
  emit('fight-room:update-flow', { room_id: r.id, fight_flow: pick(x, FLOW), answerer_user_id: x.user_id });
  if (r.flows.filter(y => y.round_id === r.round.n).every(y => y.status)) finishRound(r);
  return flowOut(x);
});
on('/fight/get-flows-info/:rid', (f, [rid]) => {
  const r = room(rid), uid = f.user_id !== undefined ? int(f.user_id) : null;
  return r.flows.filter(x => uid === null || x.user_id === uid).map(flowOut);
});
on('/fight/play/:rid/cancel_room', (f, [rid]) => {
  const r = room(rid), uid = int(f.user_id, 0);
  if (!uid || ![r.primary_user_id, r.slave_user_id, r.status === 0 && r.invited_user_id].includes(uid)) fail(4, 'Вы не участник этой игры');
  if (r.status > 1) fail(4, 'Игра в этой комнате уже закончилась');
  clearTimeout(r.timer);
  // a waiting room that its invited player declines ends as an overdue one does
  if (r.status === 0 && uid === r.invited_user_id) {
    overdue(r);
    return true;
  }
  if (r.status === 1) {
    // the one who stays wins the bank; counted as a won game, the rating is left as it is
    const other = user(uid === r.primary_user_id ? r.slave_user_id : r.primary_user_id);
    Object.assign(r, { status: 3, winner_id: other.id, win_type: 0 });
    record(r, other);
    r.paid = {};
    pay(other, r.deposit_amount);
  } else {
    r.status = 3;
    refund(r);
  }
  emit('fight-room:room-fight-canceled', { room_id: r.id, canceled_user_id: uid });
  return true;
});

on('/league/get-info/:id', (f, [id]) => {
  const l = league(id);
  return { ...leagueShort(l), LeagueBidVariants: l.LeagueBidVariants.map(v => pick(v, ['id', 'league_id', 'bid_amount', 'win_score', 'loose_score'])) };
});
on('/league/add-user-to-cluster/:uid', (f, [uid]) => {
  const u = user(uid);
  let c = clusters.find(c => c.user_id === u.id && c.league_id === u.league_id);
  if (!c) {
    const n = clusters.filter(c => c.league_id === u.league_id).length;
    clusters.push((c = { id: nid('cluster'), league_id: u.league_id, cluster_number: Math.floor(n / S.cluster_size) + 1, user_id: u.id, score: 0 }));
  }
  return { ...c };
});
on('/league/get-cluster-participants/:league/:cluster', (f, [l, n]) => {
  const lg = league(l);
  return clusters.filter(c => c.league_id === lg.id && c.cluster_number === int(n)).sort((a, b) => b.score - a.score || a.id - b.id)
    .map(c => ({ ...c, League: leagueShort(lg), User: userInfo(user(c.user_id)) }));
});

const tourOut = t => ({ ...pick(t, ['started_at', 'finished_at', 'id', 'tournament_type_id', 'league_id', 'deposit_amount', 'status']),
  TournamentType: tourType(t), TournamentBids: t.TournamentBids.map(b => pick(b, ['id', 'tournament_id', 'bid_amount'])) });
on('/tournament/get-tournaments', () => [...tournaments].sort((a, b) => a.league_id - b.league_id).map(tourOut));
on('/tournament/enter-tournament/:id', (f, [id]) => {
  const t = tournament(id), u = user(f.user_id);
  if (t.status !== 1) fail(4, 'Турнир сейчас не идёт');
  if (tusers.some(x => x.user_id === u.id && x.tournament_id === t.id)) fail(4, 'Вы уже участвуете в этом турнире');
  const bid = f.bid_amount !== undefined ? int(f.bid_amount, -1) : (t.TournamentBids[u.league_id] || t.TournamentBids[0]).bid_amount;
  if (bid < 0) fail(2, 'Неверная ставка');
  needMoney(u, bid);
  tusers.push({ created_at: now(), id: nid('tuser'), user_id: u.id, tournament_id: t.id, current_score: 0 });
  t.deposit_amount += bid;
  pay(u, -bid);
  return true;
});
on('/tournament/get-user-tournament/:uid', (f, [uid]) => {
  const u = user(uid), mine = tusers.filter(x => x.user_id === u.id).pop() || fail(1, 'Вы не участвуете в турнире');
  const t = tournament(mine.tournament_id);
  const list = tusers.filter(x => x.tournament_id === t.id).sort((a, b) => b.current_score - a.current_score || a.id - b.id);
  const place = list.indexOf(mine) + 1, pct = Math.ceil((100 * place) / list.length);
  return { ...tourOut(t), League: leagueShort(league(t.league_id)),
    TournamentUsers: list.map(x => ({ ...pick(x, TU), User: userInfo(user(x.user_id)) })), count_users: list.length,
    in_winner_list: place === 1 || pct <= S.tournament_winner_percent, your_tournament_position: pct };
});

on('/chat/add-conversation', f => {
  const a = user(f.user_id), b = user(f.receiver_user_id);
  if (a === b) fail(2, 'Нельзя начать диалог с самим собой');
  const mine = new Set(convUsers.filter(x => x.user_id === a.id).map(x => x.conversation_id));
  let c = convs.find(c => mine.has(c.id) && convUsers.some(x => x.conversation_id === c.id && x.user_id === b.id));
  if (!c) {
    const t = now();
    convs.push((c = { id: nid('conv'), name: `${a.name}, ${b.name}`, last_message: '', author_id: a.id, created_at: t, updated_at: t }));
    for (const u of [a, b]) convUsers.push({ id: nid('convUser'), user_id: u.id, conversation_id: c.id, is_private: true });
  }
  return { conversation: pick(c, CONV) };
});
on('/chat/get-conversation-info/:id', (f, [id]) => {
  const c = conversation(id), uid = convMember(c, f.user_id).user_id;
  const type = f.type !== undefined ? int(f.type) : null, roomId = int(f.room_id, 0);
  for (const n of notes) if (n.user_id === uid && n.conversation_id === c.id && !n.read) Object.assign(n, { read: 1, updated_at: now() });
  return { ...pick(c, CONV),
    Messages: messages.filter(m => m.conversation_id === c.id && (type === null || m.type === type) && (roomId <= 0 || m.room_id === roomId)).map(messageData),
    ConversationUsers: convUsers.filter(x => x.conversation_id === c.id).map(convUserOut) };
});
on('/chat/add-message/:id', (f, [id]) => {
  const c = conversation(id), uid = convMember(c, f.user_id).user_id, body = String(f.message ?? '');
  if (!body.trim()) fail(2, 'Пустое сообщение');
  const t = now(), type = int(f.type, 0) === 1 ? 1 : 0;
  const m = { id: nid('message'), conversation_id: c.id, user_id: uid, type, room_id: type ? int(f.room_id, 0) : 0, body, created_at: t, updated_at: t };
  messages.push(m);
  if (type === 1) emit('room-chat:new-room-message', { message: messageEvent(m) });
  else {
    Object.assign(c, { last_message: body, author_id: uid, updated_at: t });
    emit('conversation:new-chat-message', { message: messageEvent(m) });
    for (const cu of convUsers.filter(x => x.conversation_id === c.id && x.user_id !== uid)) {
      notes.push({ id: nid('note'), user_id: cu.user_id, message_id: m.id, conversation_id: c.id, read: 0, created_at: t, updated_at: t });
      emit('user-notifications:new-chat-message', { user_id: cu.user_id, count_new_messages: unread(cu.user_id).length });
    }
  }
  return messageData(m);
});
on('/chat/get-conversation-list/:uid', (f, [uid]) => {
  const u = user(uid);
  const rows = convs.filter(c => convUsers.some(x => x.conversation_id === c.id && x.user_id === u.id))
    .sort((a, b) => b.updated_at - a.updated_at || b.id - a.id)
    .map(c => {
      const cus = convUsers.filter(x => x.conversation_id === c.id);
      return { ...pick(c, CONV), ConversationUsers: [...cus.filter(x => x.user_id !== u.id), ...cus.filter(x => x.user_id === u.id)].map(convUserOut) };
    });
  return { count: rows.length, rows };
});
on('/chat/get-notifications/:uid', (f, [uid]) => {
  const rows = unread(user(uid).id).map(n => ({ ...n, updated_at: String(n.updated_at) }));
  return { count: rows.length, rows };
});

on('/payment/get-currency/all', () => seed.currencies.map(c => pick(c, ['id', 'setting_name', 'setting_value', 'currency_name'])));
on('/payment/create/:uid', (f, [uid]) => {
  const u = user(uid), type = int(f.operation_type, -1), sum = int(f.operation_sum, 0);
  if (![0, 1, 2].includes(type)) fail(2, 'Неизвестный тип операции');
  if (sum <= 0) fail(2, 'Сумма должна быть больше нуля');
  const op = { id: nid('op'), user_id: u.id, operation_user_id: int(f.operation_user_id, u.id), operation_type: type, operation_sum: sum,
    state: 0, currency: f.currency, service_info: f.service_info, created_at: now() };
  if (type === 1) {
    needMoney(u, sum);
    op.state = 1;
    pay(u, -sum);
  } else if (type === 2) {
    const to = findUser(op.operation_user_id) || fail(1, 'Получатель не найден');
    if (to === u) fail(2, 'Нельзя перевести TS самому себе');
    needMoney(u, sum);
    op.state = 1;
    pay(u, -sum);
    pay(to, sum);
  }
  ops.push(op);
  return pick(op, ['id', 'user_id', 'operation_user_id', 'operation_type', 'operation_sum', 'state']);
});

// ---- HTTP plumbing
function multipart(buf, boundary) {
  const fields = {}, parts = {}, delim = Buffer.from('--' + boundary);
  let pos = buf.indexOf(delim);
  while (pos !== -1) {
    const start = pos + delim.length;
    if (buf.subarray(start, start + 2).toString() === '--') break;
    const next = buf.indexOf(delim, start);
    if (next === -1) break;
    const part = buf.subarray(start + 2, next - 2), he = part.indexOf('\r\n\r\n');
    if (he !== -1) {
      const head = part.subarray(0, he).toString('utf8'), data = part.subarray(he + 4);
      const name = /\bname="?([^";\r\n]*)"?/i.exec(head), file = /\bfilename="?([^";\r\n]*)"?/i.exec(head);
      if (name && file) parts[name[1]] = { filename: file[1], data: Buffer.from(data) };
      else if (name) fields[name[1]] = data.toString('utf8');
    }
    pos = next;
  }
  return { fields, files: parts };
}
function parseBody(type, buf) {
  type = String(type || '');
  const b = /boundary=(?:"([^"]+)"|([^;\s]+))/i.exec(type);
  if (/multipart\/form-data/i.test(type) && b) return multipart(buf, b[1] || b[2]);
  return { fields: Object.fromEntries(new URLSearchParams(buf.toString('utf8'))), files: {} };
}
function send(res, status, body, type = 'application/json; charset=utf-8') {
  const data = Buffer.isBuffer(body) ? body : Buffer.from(JSON.stringify(body));
  res.writeHead(status, { 'Content-Type': type, 'Content-Length': data.length });
  res.end(data);
}
const reply = (res, result) => send(res, 200, { result, error_code: 0, error_msg: '' });
const failure = (res, code, msg, status = 200) => send(res, status, { error_code: code, error_msg: msg });

function handle(req, res, buf) {
  const url = new URL(req.url, 'http://localhost');
  const p = decodeURIComponent(url.pathname);
  if (p.startsWith('/uploads/')) {
    const data = files.get(p.slice(1));
    return data ? send(res, 200, data, 'image/jpeg') : failure(res, 404, 'Файл не найден', 404);
  }
  for (const [re, fn] of routes) {
    const m = re.exec(p);
    if (!m) continue;
    try {
      const { fields, files: up } = parseBody(req.headers['content-type'], buf);
      return reply(res, fn(fields, m.slice(1), up));
    } catch (e) {
      if (e instanceof ApiError) return failure(res, e.code, e.message);
      console.error(e);
      return failure(res, 500, 'Внутренняя ошибка сервера');
    }
  }
  failure(res, 404, 'Неизвестный запрос', 404);
}

const server = http.createServer((req, res) => {
  const chunks = [];
  req.on('data', c => chunks.push(c));
  req.on('end', () => handle(req, res, Buffer.concat(chunks)));
});
io = new Server(server);
server.on('error', e => { console.error(e.message); process.exit(1); });
server.listen(PORT, '127.0.0.1', () => console.log(`game server listening on http://127.0.0.1:${PORT}`));
