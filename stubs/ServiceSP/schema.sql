-- Database of the ServiceSP stand-in (see the README): the tables and columns that the library's
-- statements name, each with a primary key and no rows, and what the statements, written for
-- SQL Server, use that PostgreSQL lacks.

-- CONVERT(NVARCHAR(n), value [, style]); style 103 is dd/mm/yyyy. String + string.
CREATE FUNCTION nvarchar(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT 'nvarchar' $$;
CREATE FUNCTION convert(text, anyelement) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $2::text $$;
CREATE FUNCTION convert(text, timestamp, integer) RETURNS text LANGUAGE sql IMMUTABLE
    AS $$ SELECT CASE $3 WHEN 103 THEN to_char($2, 'DD/MM/YYYY') ELSE $2::text END $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
-- SQL Server's default collation compares text without regard to case: citext, where LIKE searches.
CREATE EXTENSION citext;

CREATE TABLE announcement (ann_id varchar(20) PRIMARY KEY, subject varchar(200), source varchar(20),
    ann_expired timestamp, last_updated timestamp);
CREATE TABLE latest_news (news_id varchar(20) PRIMARY KEY, subject varchar(200), news_group varchar(20),
    source varchar(20), news_expired timestamp, last_updated timestamp);

CREATE TABLE category (catid varchar(20) PRIMARY KEY, category varchar(100));
CREATE TABLE main_topic (topic_id varchar(20) PRIMARY KEY, catid varchar(20), acc_no varchar(20),
    subject varchar(200), last_updated timestamp);
CREATE TABLE topic_content (content_id varchar(20) PRIMARY KEY, topic_id varchar(20), acc_no varchar(20),
    tcontent text, created_by varchar(50), created_date timestamp, last_updated timestamp);

CREATE TABLE issue_header (issueid integer PRIMARY KEY, acc_no varchar(20), subject varchar(200),
    status varchar(20), reported_date timestamp, closed_date timestamp, assigned_to varchar(50));
CREATE TABLE issue_response (response_id varchar(20) PRIMARY KEY, issueid integer, acc_no varchar(20),
    response text);

CREATE TABLE knowledgebase_info (kb_id varchar(20) PRIMARY KEY, kb_subject citext, solution citext,
    kb_type varchar(10), systemid varchar(20));
CREATE TABLE knowledgebase (kb_key varchar(50) PRIMARY KEY, kb_id varchar(20));
CREATE TABLE knowledgebase_type (kb_type varchar(10) PRIMARY KEY, description varchar(100));
CREATE TABLE solution (solution_id varchar(20) PRIMARY KEY, kb_id varchar(20), solution_text text);

CREATE TABLE country (country_code varchar(10) PRIMARY KEY, country_name varchar(100));

-- The IP address that UpdateIP records for each online ID.
CREATE TABLE online_user (online_id varchar(20) PRIMARY KEY, ip_address varchar(50));
-- The records that UpdateDownloadStatus marks as downloaded.
CREATE TABLE download_status (doc_no varchar(50), register_user varchar(50), doc_table varchar(20),
    PRIMARY KEY (doc_no, register_user, doc_table));
