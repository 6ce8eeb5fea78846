-- Announcements for the example (see the README); the expired one and the one of another source
-- are not listed.
INSERT INTO announcement VALUES
    ('A1', 'Server maintenance on Saturday', 'EXAMPLE', now() + interval '30 days', now()),
    ('A2', 'New forum categories', 'EXAMPLE', now() + interval '7 days', now() - interval '1 day'),
    ('A3', 'Old notice', 'EXAMPLE', now() - interval '1 day', now()),
    ('A4', 'Notice of another program', 'OTHER', now() + interval '30 days', now());
