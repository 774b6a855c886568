/*
 * Tracks which term-list ids are active, in the order they were last added.
 * ActiveMyTermsListConfig keeps one list of ids; adding an id that is already there removes it
 * first and then appends it, so each id appears once and the most recently added id is last. The
 * constructor that takes a list stores that same list object, and GetActiveMyTerms returns it
 * directly, so changes made by the caller and by this class show up on both sides.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public class ActivatedMyTermsList
    {

        public ActivatedMyTermsList(string id, bool active)
        {
            Id = id;
            Active = active;
        }

        public string Id { get; set; }

        public bool Active { get; set; }
    }

    public class ActiveMyTermsListConfig
    {
        private readonly List<string> _activeMyTermsList = new List<string>();

        public ActiveMyTermsListConfig() { }
        public ActiveMyTermsListConfig(List<string> activeMyTerms)
        {
            _activeMyTermsList = activeMyTerms;
        }

        public void AddMyTermsList(string id, string path)
        {
            if (_activeMyTermsList.Contains(id))
            {
                _activeMyTermsList.Remove(id);
            }

            _activeMyTermsList.Add(id);
        }

        public void RemoveMyTermsList(string id)
        {
            if (_activeMyTermsList.Contains(id))
            {
                _activeMyTermsList.Remove(id);
            }
        }

        public List<string> GetActiveMyTerms()
        {
            return _activeMyTermsList;
        }


    }
}
