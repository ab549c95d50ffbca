/*
 * Holds one template document's code, its current path and its converted path. Each type is
 * derived as the upper-cased text after the last dot of the matching path, and has no setter, so
 * it changes only when that path is assigned.
 */
using System;

namespace PrisaZo {
    public class TemplateDoc {
        private string m_TDPath;
        private string m_TDType;
        private string m_TDNewPath;
        private string m_TDNewType;
        public string TDCode;
        public string TDPath {
            get { return m_TDPath; }
            // For example, K:\a\Letter.doc gives DOC, and a path with no dot gives an empty
            // string.
            set {
                m_TDPath = value;
                if (m_TDPath.LastIndexOf(".") >= 0) {
                    m_TDType = m_TDPath.Substring(m_TDPath.LastIndexOf(".") + 1).ToUpper();
                } else {
                    m_TDType = string.Empty;
                }
            }
        }
        public string TDType {
            get { return m_TDType; }
        }
        public string TDNewPath {
            get { return m_TDNewPath; }
            // Same rule as TDPath; Convert compares the two types to decide whether to delete the
            // original.
            set {
                m_TDNewPath = value;
                if (m_TDNewPath.LastIndexOf(".") >= 0) {
                    m_TDNewType = m_TDNewPath.Substring(m_TDNewPath.LastIndexOf(".") + 1).ToUpper();
                } else {
                    m_TDNewType = string.Empty;
                }
            }
        }
        public string TDNewType {
            get { return m_TDNewType; }
        }
    }
}
