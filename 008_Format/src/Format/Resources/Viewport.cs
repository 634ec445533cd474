/*
 * Database row for a viewport whose Data column holds its JSON. Parse rebuilds the Viewport and
 * gives it a new Id when the stored one is empty.
 */
using Newtonsoft.Json;
using System;
using WelmeTor.Format.AR;

namespace WelmeTor.Format.Resources
{
    public class ViewportTable
    {
        public Guid Id { get; set; }
        public string Name{ get; set; }
        public Guid ProjectId { get; set; }
        public string Data { get; set; }


        public Viewport Parse()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.MissingMemberHandling = MissingMemberHandling.Ignore;

            // On read, JSON values equal to their type's default, such as 0, false or null, are
            // skipped. The matching Viewport members keep the values they had after construction.
            settings.DefaultValueHandling = DefaultValueHandling.Ignore;

            var viewport = JsonConvert.DeserializeObject<Viewport>(Data, settings);
            if (viewport.Id == Guid.Empty)
                viewport.Id = Guid.NewGuid();
            return viewport;
        }
    }
}
