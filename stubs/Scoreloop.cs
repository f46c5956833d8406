// Stand-in for the Scoreloop leaderboard service's client (Scoreloop.CoreSocial.API), which can't be
// had here. The board is a local text file named by the setting SCORELOOP_BOARD (default
// scoreloop.txt in the working folder): one user a line, login, e-mail and best score separated by
// tabs, the score empty for a user with none. The first line is the device's session user.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Scoreloop.CoreSocial.API.Model;
using Range = Scoreloop.CoreSocial.API.Model.Range;

namespace Scoreloop.CoreSocial.API
{
    public class RequestControllerEventArgs<T> : EventArgs
    {
        public T Controller { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public interface IRequestController
    {
        bool IsProcessing { get; }
        event EventHandler<RequestControllerEventArgs<IRequestController>> RequestFailed;
    }

    public interface IScoresController : IRequestController
    {
        SearchList GlobalSearchList { get; }
        Score[] Scores { get; }
        bool HasNextRange { get; }
        bool HasPreviousRange { get; }
        void LoadScores(SearchList list, Range range, int mode);
        void LoadScores(SearchList list, User user, int count);
        void LoadNextRange();
        void LoadPreviousRange();
        event EventHandler<RequestControllerEventArgs<IRequestController>> RequestCancelled;
        event EventHandler<RequestControllerEventArgs<IScoresController>> ScoresLoaded;
    }

    public interface IUserController : IRequestController
    {
        void Update(string login, string email);
        event EventHandler<RequestControllerEventArgs<IUserController>> UserUpdated;
    }

    public class Session
    {
        public User User { get; internal set; }
    }

    /// <summary>
    /// Runs as a game component: a request finishes in a later Update, on the game's thread.
    /// </summary>
    public class ScoreloopClient : GameComponent
    {
        internal class Line
        {
            public User User;
            public double? Best;
        }

        readonly string path = Environment.GetEnvironmentVariable("SCORELOOP_BOARD") ?? "scoreloop.txt";
        // Requests may be started from another thread (the keyboard input's callback).
        readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();
        int ready;

        public Session Session { get; } = new Session();

        public ScoreloopClient(Game game) : base(game)
        {
            Session.User = new User(Environment.UserName, "");
        }

        public ScoreController CreateScoreController() { return new ScoreController(this); }
        public IScoresController CreateScoresController() { return new ScoresController(this); }
        public IUserController CreateUserController() { return new UserController(this); }

        /// <summary>
        /// Finishes the requests that were pending when the last Update ended, so that a request
        /// never finishes in the frame that started it.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            for (int n = ready; n > 0 && pending.TryDequeue(out Action request); n--)
                request();
            ready = pending.Count;
        }

        internal void Enqueue(Action request) { pending.Enqueue(request); }

        /// <summary>
        /// Reads the board, making a new one with the session user where there is none yet.
        /// </summary>
        internal List<Line> Read()
        {
            var board = new List<Line>();
            foreach (string text in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] field = text.Split('\t');
                board.Add(new Line
                {
                    User = new User(field[0], field.Length > 1 ? field[1] : ""),
                    Best = field.Length > 2 && field[2] != "" ? double.Parse(field[2], CultureInfo.InvariantCulture) : (double?)null
                });
            }
            if (board.Count == 0)
            {
                board.Add(new Line { User = Session.User });
                Write(board);
            }
            Session.User = board[0].User;
            return board;
        }

        internal void Write(List<Line> board)
        {
            File.WriteAllLines(path, board.Select(line => line.User.Login + "\t" + line.User.Email + "\t" +
                (line.Best.HasValue ? line.Best.Value.ToString(CultureInfo.InvariantCulture) : "")));
        }

        /// <summary>
        /// The users with a score, highest first, ranked from 1.
        /// </summary>
        internal Score[] Ranked()
        {
            return Read().Where(line => line.Best.HasValue).OrderByDescending(line => line.Best.Value)
                .Select((line, i) => new Score { Rank = i + 1, User = line.User, Result = line.Best.Value }).ToArray();
        }
    }

    public abstract class RequestController : IRequestController
    {
        internal readonly ScoreloopClient client;

        internal RequestController(ScoreloopClient client) { this.client = client; }

        public bool IsProcessing { get; private set; }

        public event EventHandler<RequestControllerEventArgs<IRequestController>> RequestFailed;

        /// <summary>
        /// Queues the request's work for the client's next Update; then done raises the
        /// controller's own event, or RequestFailed carries the board's I/O error.
        /// </summary>
        internal void Start(Action work, Action done)
        {
            IsProcessing = true;
            client.Enqueue(() =>
            {
                Exception error = null;
                try { work(); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { error = e; }
                IsProcessing = false;
                if (error == null)
                    done();
                else
                    RequestFailed?.Invoke(this, new RequestControllerEventArgs<IRequestController> { Controller = this, Error = error });
            });
        }
    }

    public class ScoreController : RequestController
    {
        internal ScoreController(ScoreloopClient client) : base(client) { }

        public event EventHandler<RequestControllerEventArgs<ScoreController>> ScoreSubmitted;

        public Score CreateScore(double result, double minorResult, int mode)
        {
            return new Score { Result = result };
        }

        /// <summary>
        /// The session user's best score becomes the higher of the old and the new.
        /// </summary>
        public void Submit(Score score)
        {
            Start(() =>
            {
                List<ScoreloopClient.Line> board = client.Read();
                board[0].Best = Math.Max(board[0].Best ?? score.Result, score.Result);
                client.Write(board);
            }, () => ScoreSubmitted?.Invoke(this, new RequestControllerEventArgs<ScoreController> { Controller = this }));
        }
    }

    class ScoresController : RequestController, IScoresController
    {
        Range range = new Range(0, 0);
        int total;

        internal ScoresController(ScoreloopClient client) : base(client) { }

        public SearchList GlobalSearchList { get; } = new SearchList();
        public Score[] Scores { get; private set; } = new Score[0];
        public bool HasNextRange { get { return range.Offset + range.Length < total; } }
        public bool HasPreviousRange { get { return range.Offset > 0; } }

        // Nothing cancels a request here.
        public event EventHandler<RequestControllerEventArgs<IRequestController>> RequestCancelled { add { } remove { } }
        public event EventHandler<RequestControllerEventArgs<IScoresController>> ScoresLoaded;

        public void LoadScores(SearchList list, Range range, int mode)
        {
            Load(all => range);
        }

        /// <summary>
        /// The count rows around the user, or the first ones for a user with no score.
        /// </summary>
        public void LoadScores(SearchList list, User user, int count)
        {
            Load(all =>
            {
                int i = Array.FindIndex(all, score => score.User.Login == user.Login);
                return new Range(Math.Max(0, Math.Min(i - count / 2, all.Length - count)), count);
            });
        }

        public void LoadNextRange()
        {
            LoadScores(GlobalSearchList, new Range(range.Offset + range.Length, range.Length), 0);
        }

        public void LoadPreviousRange()
        {
            LoadScores(GlobalSearchList, new Range(Math.Max(0, range.Offset - range.Length), range.Length), 0);
        }

        void Load(Func<Score[], Range> pick)
        {
            Start(() =>
            {
                Score[] all = client.Ranked();
                range = pick(all);
                total = all.Length;
                Scores = all.Skip(range.Offset).Take(range.Length).ToArray();
            }, () => ScoresLoaded?.Invoke(this, new RequestControllerEventArgs<IScoresController> { Controller = this }));
        }
    }

    class UserController : RequestController, IUserController
    {
        internal UserController(ScoreloopClient client) : base(client) { }

        public event EventHandler<RequestControllerEventArgs<IUserController>> UserUpdated;

        public void Update(string login, string email)
        {
            Start(() =>
            {
                List<ScoreloopClient.Line> board = client.Read();
                board[0].User = new User(login, email);
                client.Write(board);
                client.Session.User = board[0].User;
            }, () => UserUpdated?.Invoke(this, new RequestControllerEventArgs<IUserController> { Controller = this }));
        }
    }
}

namespace Scoreloop.CoreSocial.API.Model
{
    public class User
    {
        public User(string login, string email)
        {
            Login = login;
            Email = email;
        }

        public string Login { get; }
        public string Email { get; }
    }

    public class Score
    {
        public int Rank { get; internal set; }
        public User User { get; internal set; }
        public double Result { get; internal set; }
    }

    public class Range
    {
        public Range(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }

        public int Offset { get; }
        public int Length { get; }
    }

    public class SearchList { }
}
