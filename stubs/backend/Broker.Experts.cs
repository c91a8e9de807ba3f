// Stand-in for the broker backend (see README "Backend stand-in"): the experts an account registers
// when it first trusts one (MainForm.RegisterExpert), listed under the navigator's archive node and
// fetched back from there, and the magic number and comment an expert attaches to its positions
// and orders (AccountMonitor). Both are kept per account, in memory.
using System;
using System.Collections.Generic;

namespace Backend
{
    class RegisteredExpert
    {
        public string Id, Name, Kind, Source, About;
        public int Revision;
    }

    partial class Broker
    {
        readonly Dictionary<Account, List<RegisteredExpert>> experts = new Dictionary<Account, List<RegisteredExpert>>();
        readonly Dictionary<Account, Dictionary<string, object[]>> tradeMeta = new Dictionary<Account, Dictionary<string, object[]>>();
        int nextExpert = 1;

        void RegisterExpertCalls()
        {
            http.Api(POST, S.Of("GetString4799"), true, RegisterExpert);
            http.Api(GET, S.Of("GetString1479"), true, ListExperts);
            http.ApiPrefixed(GET, S.Of("GetString4798"), true, FetchExpert);
            http.Api(GET, "laye26", true, ListTradeMeta);
            http.Api(POST, "laye46", true, SaveTradeMeta);
        }

        List<RegisteredExpert> ExpertsOf(Account account) { return Kept(experts, account); }

        /// <summary>
        /// POST GetString4799() {Hy: name, NQ: kind, Nq: source, Nr: about, ...} → {GetString4800: true
        /// when it replaced an earlier registration of that name, whose revision it raises}.
        /// </summary>
        object RegisterExpert(Request r)
        {
            string name = r.Text(S.Of("Hy"));
            lock (experts)
            {
                RegisteredExpert expert = ExpertsOf(r.Session.Account).Find(e => e.Name == name);
                bool replaced = expert != null;
                if (!replaced) ExpertsOf(r.Session.Account).Add(expert = new RegisteredExpert { Id = "E" + nextExpert++, Name = name });
                expert.Kind = r.Text(S.Of("NQ"));
                expert.Source = r.Text(S.Of("Nq"));
                expert.About = r.Text(S.Of("Nr"));
                expert.Revision++;
                return new Dictionary<string, object> { { S.Of("GetString4800"), replaced } };
            }
        }

        /// <summary>GET GetString1479() → {GetString1480: [{Gs: id, Hy: name, NQ: kind, GetString4797: revision, Nr: about}]}.</summary>
        object ListExperts(Request r)
        {
            var list = new List<object>();
            lock (experts)
                foreach (RegisteredExpert e in ExpertsOf(r.Session.Account))
                    list.Add(new Dictionary<string, object> { { S.Of("Gs"), e.Id }, { S.Of("Hy"), e.Name }, { S.Of("NQ"), e.Kind }, { S.Of("GetString4797"), e.Revision }, { S.Of("Nr"), e.About } });
            return new Dictionary<string, object> { { S.Of("GetString1480"), list } };
        }

        /// <summary>GET GetString4798() ID → {Hy: name, NQ: kind, Nq: source}; 404 for an unknown id.</summary>
        object FetchExpert(Request r)
        {
            string id = Uri.UnescapeDataString(r.Rest);
            lock (experts)
            {
                RegisteredExpert e = ExpertsOf(r.Session.Account).Find(x => x.Id == id);
                if (e == null) throw new ApiError(404, "no expert " + id);
                return new Dictionary<string, object> { { S.Of("Hy"), e.Name }, { S.Of("NQ"), e.Kind }, { S.Of("Nq"), e.Source } };
            }
        }

        Dictionary<string, object[]> MetaOf(Account account) { return Kept(tradeMeta, account); }

        /// <summary>GET laye26 → {laye27: [{GetString661: position or order id, laye08: magic, laye29: comment}]}.</summary>
        object ListTradeMeta(Request r)
        {
            var list = new List<object>();
            lock (tradeMeta)
                foreach (var entry in MetaOf(r.Session.Account))
                    list.Add(new Dictionary<string, object> { { S.Of("GetString661"), entry.Key }, { "laye08", entry.Value[0] }, { "laye29", entry.Value[1] } });
            return new Dictionary<string, object> { { "laye27", list } };
        }

        /// <summary>POST laye46 {GetString661: id, laye08: magic, laye29: comment} stores them for that id.</summary>
        object SaveTradeMeta(Request r)
        {
            string id = r.Text(S.Of("GetString661"));
            if (id.Length == 0) throw new ApiError(400, "no id");
            lock (tradeMeta) MetaOf(r.Session.Account)[id] = new object[] { (long)Number(r, "laye08"), r.Text("laye29") };
            return null;
        }
    }
}
